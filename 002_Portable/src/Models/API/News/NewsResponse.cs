/*
 * API response adding a news array to the shared success fields; each entry has id, title, content
 * and image URL.
 */
using Portable.Models.API.News;

namespace Portable.Models.API.News
{
    class NewsResponse : Response
    {
        public News[] news { get; set; }
    }

    class News
    {
        public int id { get; set; }
        public string new_content { get; set; }
        public string title { get; set; }
        public string img_url { get; set; }
    }
}
