// Stand-in for the separate VideoPlayer control: a plain control that holds the address or the stream
// it is given to play; it decodes and plays nothing.
using System;
using System.IO;
using System.Windows.Controls;

namespace VideoPlayer
{
    public class Page : UserControl
    {
        public Uri Source { get; set; }

        public Stream Stream { get; private set; }

        public void SetSource(Stream stream)
        {
            Stream = stream;
        }
    }
}
