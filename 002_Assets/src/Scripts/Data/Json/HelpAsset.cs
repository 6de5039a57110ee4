using System;

namespace Data.Json
{
    // One entry of the help list: its title and the text that the help view shows.
    [Serializable]
    public class HelpAsset
    {
        public string title;
        public string text;
    }
}
