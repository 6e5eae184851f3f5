/*
 * Orders COM port names by the number after their first three characters, so COM2 sorts before
 * COM10; a name that is too short, null or has a non-numeric suffix counts as 0.
 */
using System;
using System.Collections.Generic;

namespace AlroVo
{
    internal class COMPortsComparer:IComparer<string>
    {
        public int Compare(string comPort1, string comPort2)
        {
            int comPort1Nr = 0;
            int comPort2Nr = 0;

            try
            {
                comPort1Nr = int.Parse(comPort1.Substring(3));
            }
            catch
            { }
            try
            {
                comPort2Nr = int.Parse(comPort2.Substring(3));
            }
            catch
            { }

            return comPort1Nr.CompareTo(comPort2Nr);
        }
    }
}
