/*
 * Label is a text widget with an optional icon, aligned left by default. An ObjectChangeMonitor
 * tracks changes to the icon. GetCommandsInternal turns a pending icon change into a set-icon
 * command carrying the image ID, or into a clear-icon command. ParseCommand does the reverse for
 * received set-icon and clear-icon commands.
 */
using System;
using System.Collections.Generic;

using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Utils;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
  [WidgetType(WidgetType.LABEL)]
  internal class Label : TextWidgetBase
  {
    public Label(IWidgetContainer parent)
      : base(parent)
    {
      // The icon starts as null, meaning no icon.
      _icon = new ObjectChangeMonitor<Image>(OnModifiedObject, null);
    }

    internal Label(IWidgetContainer parent, int id, string name)
      : base(parent, id, name)
    {
      _icon = new ObjectChangeMonitor<Image>(OnModifiedObject, null);
    }

    internal override HorizontalAlignment GetInitialTextAlign()
    {
      return HorizontalAlignment.LEFT;
    }

    #region Label2

    private ObjectChangeMonitor<Image> _icon;

    public Image Icon
    {
      get { return _icon.Value; }
      set { _icon.Value = value; }
    }

    #region Command methods

    /// <summary>
    /// The opcode is followed by the icon ID as a 16-bit value.
    /// </summary>
    internal static IList<byte> CreateSetIconCommand(UInt16 idIcon)
    {
      List<byte> cmd = new List<byte>();
      cmd.Add((byte)HermesFrontendCommand.SET_ICON);
      CommandBlock.AddShort(idIcon, cmd);
      return cmd;
    }
    IList<byte> CreateClearIconCommand()
    {
      return new byte[] { (byte)HermesFrontendCommand.CLEAR_ICON };
    }

    #endregion Command methods

    internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
    {
      bool parsed = base.ParseCommand(data, startPos, out endPos, res);

      if (!parsed)
      {
        endPos = startPos;
        try
        {
          switch ((HermesFrontendCommand)data[endPos++])
          {
            case HermesFrontendCommand.SET_ICON:
              // Reads an unsigned 16-bit ID and wraps it in an Image.
              Icon = new Image(CommandBlock.GetUShort(data, ref endPos));
              parsed = true;
              break;
            case HermesFrontendCommand.CLEAR_ICON:
              Icon = null;
              parsed = true;
              break;
            case HermesFrontendCommand.CLEAR_MENU:
            default:
              // Steps back over the opcode, so endPos equals startPos and parsed stays false.
              endPos = endPos - 1;
              break;
          }
        }
        catch (Exception ex)
        {
          throw new ParseWidgetException(this, "The command cannot be parsed --> Label", ex);
        }
      }

      return parsed;
    }

    internal override ICommandList GetCommandsInternal(bool clear)
    {
      ICommandList cmdLst = base.GetCommandsInternal(clear);
      // A set-icon command is added whether or not clear is set. A clear-icon command is added
      // only when clear is true, and only then is the change accepted. With clear false, the
      // change stays pending for a later call.
      if (_icon.IsChanged)
      {
        if (_icon.Value != null)
        {
          cmdLst.Add(WelraNor.ProtocolLayer.ProtocolFactory.CreateCommand(
            CreateSetIconCommand((UInt16)_icon.Value.ID)));
        }
        else
        {
          if (clear)
          {
            cmdLst.Add(WelraNor.ProtocolLayer.ProtocolFactory.CreateCommand(
              CreateClearIconCommand()));
          }
        }
        if(clear) _icon.AcceptChanges();
      }

      return cmdLst;
    }
    #endregion Label2
  }
}
