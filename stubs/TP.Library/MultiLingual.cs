// Stand-in for the TP library's multilingual texts (outside code, not served): there are no
// language files, so a text is always the one given.
using System;

namespace TP.Library.MultiLingual
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MLClassAttribute : Attribute
    {
    }

    public class MLString
    {
        public string Text { get; }

        public MLString(string text)
        {
            Text = text;
        }
    }
}
