/*
 * Combines sending and receiving telegrams with connected and error events.
 */
using System;

namespace GALVONIA.WelraNor.Utils
{
  internal interface IOMComm : IOMCommOut, IOMCommIn
  {
    event EventHandler Connected;

    event EventHandler<ErrorProviderEventArgs> ErrorProvider;
  }
}
