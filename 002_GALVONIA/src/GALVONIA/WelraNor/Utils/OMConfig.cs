/*
 * Holds the connection settings: serial port, machine name, server port, baud rate, Ethernet and
 * radio switches and local IP address. Unset values default to Com1, port 25000, 115200 baud, both
 * links enabled and any local address. Maintenance mode is wrapped in a change monitor whose
 * Modified event is re-raised as MaintenanceModeChanged with this config as sender.
 */
using System;
using System.Net;
using GALVONIA.Utils;


namespace GALVONIA.WelraNor.Utils
{
  internal class OMConfig
  {

    private string _comPort;
    private string _machineName;
    private int _serverPort;
    private GALVONIA_BaudRate _baudRate;
    private bool _enableEthernet = true;
    private bool _enableRadio = true;
    private IPAddress _localIpAddress = IPAddress.Any;
    ObjectChangeMonitor<bool> _maintenanceMode = new ObjectChangeMonitor<bool>(false);

    public OMConfig ()
    {
      Init ("Com1", "DefaultHost", 25000, GALVONIA_BaudRate.Bd_115200);
    }

    public OMConfig (string machineName)
    {
      Init ("Com1", machineName, 25000, GALVONIA_BaudRate.Bd_115200);
    }

    public OMConfig (string comPort, string machineName)
    {
      Init (comPort, machineName, 25000, GALVONIA_BaudRate.Bd_115200);
    }

    public OMConfig (string comPort, string machineName, int serverPort, GALVONIA_BaudRate baudRate)
    {
      Init (comPort, machineName, serverPort, baudRate);
    }

    private void Init (string comPort, string machineName, int serverPort, GALVONIA_BaudRate baudRate)
    {
      _comPort = comPort;
      // Assigned through the property, not the field, so names passed to any constructor are
      // checked for ASCII too.
      MachineName = machineName;
      _serverPort = serverPort;
      _baudRate = baudRate;
      // Each constructor calls Init once, so the handler is attached once per instance.
      _maintenanceMode.Modified += new ObjectChangeMonitor<bool>.ModifiedDelegate(_maintenanceMode_Modified);
    }

    public IPAddress LocalIpAddress
    {
      get { return _localIpAddress; }
      set { _localIpAddress = value; }
    }

    public bool EnableEthernet
    {
      get { return _enableEthernet; }
      set { _enableEthernet = value; }
    }

    public bool EnableRadio
    {
      get { return _enableRadio; }
      set { _enableRadio = value; }
    }

    public string ComPort
    {
      get { return _comPort; }
      set { _comPort = value; }
    }

    public string MachineName
    {
      get { return _machineName; }
      set
      {
        int charCounter;
        // Every character must be in 0 to 127; one outside aborts the assignment with
        // FormatException before the field is changed.
        for (charCounter = 0; charCounter < value.Length; charCounter++)
        {
          char c = value[charCounter];

          if ((int) c > (int) '\x007f'  || (int) c < (int) '\x0000') 
            throw new FormatException ("The MachineName can only consist of ASCII characters (0-127).");
        }
        _machineName = value;
      }
    }

    public int ServerPort
    {
      get { return _serverPort; }
      set { _serverPort = value; }
    }

    public GALVONIA_BaudRate BaudRate
    {
      get { return _baudRate; }
      set { _baudRate = value; }
    }

    internal bool MaintenanceMode
    {
      get
      {
        return _maintenanceMode.Value;
      }
      set
      {
        // Goes through the monitor so that its Modified event, and in turn MaintenanceModeChanged,
        // can be raised.
        _maintenanceMode.Value = value;
      }
    }

    public event ObjectChangeMonitor<bool>.ModifiedDelegate MaintenanceModeChanged;
    void _maintenanceMode_Modified(object sender, object oldVal, object newVal)
    {
      // oldVal and newVal are passed on from the monitor unchanged, as objects.
      if (MaintenanceModeChanged != null)
        MaintenanceModeChanged (this, oldVal, newVal);
    }
  }
}
