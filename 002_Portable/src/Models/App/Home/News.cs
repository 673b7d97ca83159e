/*
 * App-side news item with id, title, short and long text and an image string.
 */
namespace Portable.Models.App.Home
{
    class News
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ShortText { get; set; }
        public string LongText { get; set; }
        public string Image { get; set; }
    }
}
