/*
 * Timestamped X and Y doubles plus a float position pair, PosX and PosY; the default constructor
 * leaves DateTime.MinValue and zeros, and the other constructor sets all five.
 */
using System;

namespace Thorlabs.PMGUI.BaseDevice
{
    public class DatePointPos
    {
        public DateTime Time { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public float PosX { get; set; }
        public float PosY { get; set; }

        public DatePointPos()
        {
        }

        public DatePointPos(DateTime time, double x, double y, float posX, float posY)
        {
            Time = time;
            X = x;
            Y = y;
            PosX = posX;
            PosY = posY;
        }
    }
}
