/*
 * Data shapes for an updater reply: a list of items, each naming a file, its URL, hash and action.
 */
using System.Collections.Generic;

namespace Core.Executable
{
    public class UpdaterResponse
    {
        public List<UpdaterItem> Items { get; set; }
    }

    public class UpdaterItem
    {
        public string Filename { get; set; }

        public string Url { get; set; }

        public string Hash { get; set; }

        public string Action { get; set; }
    }
}
