/*
 * Holds one pen sample as text fields, x, y, w, t and ink_color, and converts it to and from a
 * comma-separated string. The layout depends on the document version: version 0 writes four values
 * and omits t, version 2 writes five. t defaults to "0" whenever it is not supplied.
 */
using System;

namespace Ixnetec.IDML
{
    [Serializable]
    public class Point
    {
        public String x;
        public String y;
        public String w;
        public String ink_color;
        public String t = "0";

        public Point(String x, String y, String w, String ink_color)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.ink_color = ink_color;
        }

        public Point(String x, String y, String w, String t, String ink_color)
        {
            this.x = x;
            this.y = y;
            this.w = w;
            this.t = t;
            this.ink_color = ink_color;
        }

        /// <summary>
        /// Splits on commas. Version 0 needs at least four parts and version 2 at least five, or
        /// indexing throws; any other version leaves every field but t null.
        /// </summary>
        internal Point(String point_string, uint document_version)
        {
            //Find version formatting to use
            switch (document_version)
            {
                case 0:
                    String[] split = point_string.Split(',');
                    this.x = split[0];
                    this.y = split[1];
                    this.w = split[2];
                    this.ink_color = split[3];
                    break;
                case 2:
                    String[] parts = point_string.Split(',');
                    this.x = parts[0];
                    this.y = parts[1];
                    this.w = parts[2];
                    this.t = parts[3];
                    this.ink_color = parts[4];
                    break;
            }
        }

        /// <summary>
        /// Every value is followed by a comma, including the last. For x=10, y=20, w=5, t=7 and
        /// ink_color "blue", version 2 gives "10,20,5,7,blue," and version 0 gives "10,20,5,blue,".
        /// Any other version gives an empty string.
        /// </summary>
        internal String toString(uint document_version)
        {
            String returnString = "";
            // Find version formatting to use
            switch (document_version)
            {
                case 0:
                    returnString += x;
                    returnString += ",";
                    returnString += y;
                    returnString += ",";
                    returnString += w;
                    returnString += ",";
                    returnString += ink_color;
                    returnString += ",";
                    break;
                case 2:
                    returnString += x;
                    returnString += ",";
                    returnString += y;
                    returnString += ",";
                    returnString += w;
                    returnString += ",";
                    returnString += t;
                    returnString += ",";
                    returnString += ink_color;
                    returnString += ",";
                    break;
            }
            return returnString;
        }
    }
}
