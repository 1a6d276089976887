using System;

namespace VALLEMEX.socket
{
    /// <summary>
    /// Contents of a settings or scene file: data is the hex stream of the device's frames.
    /// </summary>
    class SceneData
    {
        public String data { get; set; }
        public String dateStr { get; set; }
        public String name { get; set; }
        public int type { get; set; }
        public String typeStr { get; set; }
    }
}
