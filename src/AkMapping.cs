/*
 * Holds one version-to-color entry: a version, a display color, a name and the same color as a hex
 * string. Color and ColorHex are separate fields, so the class does not keep them in step; callers
 * set both.
 */
using System;
using System.Windows.Media;

namespace Regulatory
{
    public class AkMapping
    {
        private Version _akVersion;

        public Version AkVersion
        {
            get { return _akVersion; }
            set { _akVersion = value; }
        }


        private Color _color;

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _colorHex;

        public string ColorHex
        {
            get { return _colorHex; }
            set { _colorHex = value; }
        }
    }
}
