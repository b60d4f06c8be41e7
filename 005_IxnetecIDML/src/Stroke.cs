/*
 * Holds a list of points plus start time, time unit and erase flag. It converts the points to one
 * text line in which each point's text ends with ';', as used by PenData's compression, and parses
 * that text back. The version argument is passed through to Point for each point.
 */
using System;
using System.Collections.Generic;

namespace Ixnetec.IDML
{
    [Serializable]
    public class Stroke
    {
        public List<Point> points;
        public DateTime startTime = DateTime.UtcNow;
        public pointTimeUnit ptu = pointTimeUnit.Millisecond;
        public bool isErased;

        /// <summary>
        /// Stored as its integer value in the pointTimeOffset field of each compressed stroke.
        /// </summary>
        public enum pointTimeUnit : int
        {
            Nanosecond = 0,
            Millisecond = 1,
            Second = 2
        }

        public Stroke(List<Point> points)
        {
            this.points = points;
        }

        /// <summary>
        /// Splits on ';' and skips pieces without a comma. For example, "1,2,3,c,;4,5,6,c,;" splits
        /// into three pieces; the empty last one is dropped, giving two points. isErased stays
        /// false.
        /// </summary>
        internal Stroke(string stroke_string, uint document_version, DateTime start_time, pointTimeUnit ptu)
        {
            this.startTime = start_time;
            this.ptu = ptu;
            this.points = new List<Point>();
            String[] stringPoints = stroke_string.Split(';');
            foreach (String point in stringPoints)
            {
                if (point.Contains(","))
                {
                    this.points.Add(new Point(point, document_version));
                }
            }
        }

        /// <summary>
        /// Appends ';' after each point, so a stroke with no points becomes an empty string.
        /// </summary>
        internal String toString(uint document_version)
        {
            String returnString = "";
            foreach (Point p in points)
            {
                returnString += p.toString(document_version);
                returnString += ";";
            }
            return returnString;
        }
    }
}
