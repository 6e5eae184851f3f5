/*
 * A serializable telegram that holds a command list and serial number, builds its bytes, reports
 * validity and can split into several telegrams.
 */
using GALVONIA.WelraNor.Serialization;
using System.Collections;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Utils
{
  internal interface ITelegram : ISerialization
  {
    ICommandList Data { get; set; }

    int SerialNumber { get; set; }

    byte[] BuildTelegram();

    bool IsValid { get; }

    IList<ITelegram> Split();
  }
}
