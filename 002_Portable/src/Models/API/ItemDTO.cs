namespace Portable.Models.API
{
    /// <summary>
    /// A pair of values sent as one JSON object: {"Item1": ..., "Item2": ...}.
    /// </summary>
    class ItemDTO<T1, T2>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }

        public ItemDTO(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
