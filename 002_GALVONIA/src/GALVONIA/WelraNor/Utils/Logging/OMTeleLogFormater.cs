/*
 * Static helpers that build one telegram log line in a StringBuilder: a direction arrow, the local
 * time, the name between " |--" and "--|", then the bytes in hex.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace GALVONIA.WelraNor.Utils.Logging
{
  internal abstract class OMTeleLogFormater
  {
    internal static void AppendLogDirection (StringBuilder sbTarget, bool input)
    {
      if (input)
        sbTarget.Append ("---> ");
      else
        sbTarget.Append ("<--- ");
    }

    /// <summary>
    /// Synchronized on a static method locks on the type, so concurrent callers take turns here.
    /// </summary>
    [MethodImpl (MethodImplOptions.Synchronized)]
    internal static void AppendLogTime (StringBuilder sbTarget)
    {
      DateTime DT = new DateTime (DateTime.Now.Ticks);

      // Day and month abbreviations follow the current culture.
      sbTarget.Append (DT.ToString ("ddd MMM dd HH':'mm':'ss"));
      sbTarget.Append ("."); // I need the dot inside the time section
      // Milliseconds are not zero-padded, so 5 ms is written as ".5".
      sbTarget.Append (DT.Millisecond.ToString ());
    }

    internal static void AppendLogName (StringBuilder sbTarget, string name)
    {
      sbTarget.Append (" |--");
      sbTarget.Append (name);
      sbTarget.Append ("--|");
    }

    internal static void AppendLogData (StringBuilder sbTarget, IList<byte> data)
    {
      for (int index = 0; index < data.Count; index++)
      {
        // Bytes are not zero-padded and each is followed by '|': 0x0A, 0xFF gives "A|FF|".
        sbTarget.Append (data[index].ToString ("X"));
        sbTarget.Append ("|");
      }
    }

    internal static void AppendLogHeader (StringBuilder sbTarget, bool input, string name)
    {
      AppendLogDirection (sbTarget, input);
      AppendLogTime (sbTarget);
      AppendLogName (sbTarget, name);
    }

    internal static void AppendLog (StringBuilder sbTarget, bool input, string name, IList<byte> data)
    {
      AppendLogHeader (sbTarget, input, name);
      AppendLogData (sbTarget, data);
    }


  }
}
