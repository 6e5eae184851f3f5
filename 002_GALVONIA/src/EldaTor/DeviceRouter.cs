/*
 * Drives a router-class device through a chain of request and reply states held in Status. Each
 * received type-0 telegram is routed by the current state to a parser. When the parser accepts the
 * reply, updateAndSwitchToNextState sets the next state and queues the next request byte. Typical
 * order: version request 0x82, then for OMB kinds the type request 0x84, then channel request
 * 0x83, then normal. Licence download, channel changes and ID-code requests re-enter this machine
 * through their own states. Every request goes through Commands.SendSequence and Transmit on the
 * wrapped device set by setWelraNorRouterDevice, which must be an IClassicDevice.
 */
using System;
using GALVONIA;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Utils;


namespace EldaTor
{
    class DeviceRouter : Device
    {
        protected string networkaddress = null;
        private int _channel = 0;
        /// <summary>
        /// Set only by the OMB-type reply: true when that reply carried at most two data bytes.
        /// </summary>
        bool _isOldDevice = false;

        public delegate void IDCodeAvailable(object sender, System.EventArgs e);

        /// <summary>
        /// Raised after a licence or ID-code reply has been parsed, with null as the event
        /// arguments.
        /// </summary>
        public event IDCodeAvailable IDCodeAvailableEvent;

        #region EldaTor
        public bool IsOldDevice
        {
            get { return _isOldDevice; }
        }

        /// <summary>
        /// Raised only when a reply ends the license_updating state.
        /// </summary>
        public event System.EventHandler<System.EventArgs> LicenseUpdated;
        /// <summary>
        /// Raised with the new limit each time a licence reply has platform bit 0x20 set, even if
        /// the value did not change.
        /// </summary>
        public event System.EventHandler<GenericEventArgs<int>> MaxNumberOfChildDevicesChanged;

        /// <summary>
        /// The wrapped device that every command is sent through. Most senders cast it to
        /// IClassicDevice.
        /// </summary>
        private IDevice _welraNordevice = null;
        #endregion

        #region EldaTor
        public IDevice WelraNordevice
        {
            get { return _welraNordevice; }
            set { _welraNordevice = value; }
        }
        #endregion

        /// <summary>
        /// Scales the raw demo-time byte with truncation: a byte of 255 gives 239 and a byte of 10
        /// gives 9.
        /// </summary>
        public static float DEMOFACTOR = 0.94f;
        private int _demoTime = 0;
        /// <summary>
        /// Set through LicenseKey. downloadLicenceKey reads its Length and indexes 0 to 7, so it
        /// must be set and hold at least eight bytes first.
        /// </summary>
        byte[] _licenceKey;
        private byte[] _internalId = null;
        
        #region EldaTor
        public int DemoTime
        {
            get { return _demoTime; }
        }
        #endregion

        #region EldaTor
        public bool isValidLicenseKey(string licensekey)
        {
            System.Console.WriteLine("Magic happens here: DeviceRouter::isValidLicense - to be implemented by Bertram");
            return true;
        }
        #endregion

        /// <summary>
        /// Turns hex digit pairs into bytes, e.g. "0A1F" into {0x0A, 0x1F}. An odd-length string
        /// returns null, and a non-hex pair makes byte.Parse throw.
        /// </summary>
        private byte[] toByteArray(string str)
        {
            byte[] res = null;

            if (str.Length % 2 == 0)
            {
                res = new byte[str.Length / 2];

                for (int i = 0; i < str.Length / 2; i++)
                {
                    res[i] = byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
            }

            return res;
        }

        #region EldaTor
        public void downloadLicenceKey()
        {
            // The command is opcode 14 followed by the key with each byte pair swapped. Key {k0,
            // k1, ..., k7} is sent as {14, k1, k0, k3, k2, k5, k4, k7, k6}. Key bytes past the
            // eighth are not copied, and their slots stay zero.
            if (_licenceKey.Length > 0) 
            {
                byte[] command = new byte[1 + _licenceKey.Length];
                command[0] = 14;
                command[1] = _licenceKey[1];
                command[2] = _licenceKey[0];
                command[3] = _licenceKey[3];
                command[4] = _licenceKey[2];
                command[5] = _licenceKey[5];
                command[6] = _licenceKey[4];
                command[7] = _licenceKey[7];
                command[8] = _licenceKey[6];

                try
                {
                    // The Status setter can throw. If it does, the failure is logged and nothing
                    // is sent.
                    Status = Stati.license_updating;
                }
                catch (Exception e)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                    return;
                }   

                ((IClassicDevice)_welraNordevice).Commands.SendSequence(command);
                _welraNordevice.Transmit();
                // the router's ID code tells the licence it now holds and ends license_updating
                requestIDCode();
            }
        }
        #endregion

        /** encoding of string values */
        #region EldaTor
        public byte[] LicenseKey
        {
            get { return _licenceKey; }
            set { _licenceKey = value; }
        }
        #endregion

        #region EldaTor
        /// <summary>
        /// Returns the ISO-8859-1 byte of one character, e.g. 'A' gives 0x41 and 'é' gives 0xE9.
        /// Characters outside that set map to the encoder's replacement '?'.
        /// </summary>
        public static byte Asc(char src)
        {
            //Return the char value at the specified index of this string object.
            return System.Text.ASCIIEncoding.GetEncoding("iso-8859-1").GetBytes(src + "")[0];
        }
        #endregion
        
        #region EldaTor
        public string InternalId
        {
            // Only a 12-byte id is formatted, as 24 uppercase hex digits, e.g. {0x0a, 0xff, ...}
            // gives "0AFF...". A null id or an id of any other length gives "".
            get 
            {
                if (_internalId != null) 
                {
                    if (_internalId.Length == 12)
                    {
                        string internalId = _internalId[0].ToString("x2");
                        internalId = internalId + _internalId[1].ToString("x2");
                        internalId = internalId + _internalId[2].ToString("x2");
                        internalId = internalId + _internalId[3].ToString("x2");
                        internalId = internalId + _internalId[4].ToString("x2");
                        internalId = internalId + _internalId[5].ToString("x2");
                        internalId = internalId + _internalId[6].ToString("x2");
                        internalId = internalId + _internalId[7].ToString("x2");
                        internalId = internalId + _internalId[8].ToString("x2");
                        internalId = internalId + _internalId[9].ToString("x2");
                        internalId = internalId + _internalId[10].ToString("x2");
                        internalId = internalId + _internalId[11].ToString("x2");
                        return internalId.ToUpper();
                    }
                }
                return "";
            }
        }
        #endregion

        #region EldaTor
        public int MaxNumberOfChildDevices
        {
            // Stays 0 until a licence reply arrives with platform bit 0x20 set.
            get { return _maxNumberOfChildDevices; }
        }
        #endregion
        private int _maxNumberOfChildDevices;
        private bool _demoMode;

        #region EldaTor
        public bool isDemoMode()
        {
            return _demoMode;
        }
        #endregion

        #region EldaTor
        public int Channel
        {
            get { return _channel; }
            // The new value is always stored. It is sent to the router only when the device is in
            // normal. In any other state, a later channel reply overwrites the stored value.
            set
            {
                Logger.log(Logger.Type.ChannelChanging, "Kanalwechsel initialisiert");
                _channel = value;
                
                if (Status == Stati.normal)
                {
                    Logger.log(Logger.Type.ChannelChanging, "Channel::setting state to changing");
                    try
                    {
                        // Entering rfchannelnumber_updating makes onReceivedTelegram treat the
                        // next router reply as the channel answer.
                        Status = Stati.rfchannelnumber_updating;
                    }
                    catch (Exception e)
                    {
                        Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                        return;
                    }

                    tryToSetRFChannelNumber(value);
                }
                else
                {
                    Logger.log(Logger.Type.ChannelChanging, "Channel::setting, mode was not 'normal'...");
                }
            }
        }
        #endregion

        /** CONSTUCTOR **/
        #region EldaTor
        public DeviceRouter(EldaTor eldaTor, DeviceType devicetype, int serialnumber) : base()
        {
            _eldaTor = eldaTor;
            _serialnumber = serialnumber;
            _devicetype = devicetype;
            // A ROUTER starts in versionnumber_updating, so its first type-0 reply is parsed as a
            // version. Other types start uninitialized, and for OMB and OMB_SLAVE their first
            // telegram triggers the version request.
            if (devicetype == DeviceType.ROUTER)
            {
                _status = Stati.versionnumber_updating;
            }
            else
            {
                _status = Stati.uninitialized;
            }
            // Placeholder shown until a version reply replaces it.
            Version = "a.b.c.";
        }
        #endregion

        #region EldaTor
        public void setWelraNorRouterDevice(IDevice device)
        {
            // The cast throws for a device that is not an IClassicDevice. Calling this twice
            // subscribes the handler twice, so each telegram would be handled twice.
            _welraNordevice = device;
            ((IClassicDevice)device).ReceivedTelegram
                 += onReceivedTelegram;

        }
        #endregion

        private void tryToSetRFChannelNumber(int targetChannelNumber)
        {
            if (_welraNordevice != null)
            {
                // Request {0x01, channel} switches the RF channel. Only the low byte of the number
                // is sent, so 300 would go out as 44.
                byte[] routerData = new byte[2];
                //bit:
                // R 01h Switch RF channel number
                // Request: 01hn01h <RF-Channel-Number>

                routerData[0] = 0x01;
                routerData[1] = (byte) targetChannelNumber;
                
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(routerData);
                _welraNordevice.Transmit();

                // After switching, the channel is read back so the stored value matches what the
                // router reports.
                initRFChannelCacheUpdate();
            }
        }


        /** function to start updateing the rfchannelnumber */
        #region EldaTor
        public void initRFChannelCacheUpdate()
        {
            // Does nothing without a wrapped device. Coming from Channel, the state is already
            // rfchannelnumber_updating and is simply set again. The state-changed notification is
            // sent after the 0x83 request has been queued.
            if (_welraNordevice != null)
            {
                try
                {
                    Status = Stati.rfchannelnumber_updating;
                }
                catch (Exception e)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                    return;
                }


                Logger.log(Logger.Type.ChannelChanging, "Channel::setting state to changing");
                requestRFChannelNumber();

                _eldaTor.fireStateChangedEvent(this);
            }
        }
        #endregion

        private bool processChannelUpdating(IDevice dev, ITelegramType0 typ0)
        {
            // Only a router-instruction reply with exactly one data byte counts as the channel
            // answer. Anything else leaves the state unchanged.
            if (typ0.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
            {
                if (typ0.Data.RawData.Length == 1)
                {
                    Logger.log(Logger.Type.RouterDetails, "deviceRouter:: THE CHANNEL OF OMB " + dev.SerialNumber + " is " + typ0.Data.RawData[0]);
                    try
                    {
                        // The state is set to normal here, and the caller sets normal again
                        // through updateAndSwitchToNextState.
                        Status = Stati.normal;
                    }
                    catch (Exception e)
                    {
                        Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                        return false;
                    }

                    // The reported channel always ends up as the stored value, replacing any value
                    // set while the router was busy.
                    int responseChannel = typ0.Data.RawData[0];

                    if (_channel == 0 && responseChannel > 0)
                    {
                        _channel = responseChannel;
                    }
                    //update to the current channel value
                    _channel = responseChannel;
                    return true;
                }
            }
            return false;
        }

        /** workhorses **/


        /** function to start updateing the idcode */
        #region EldaTor
        public void requestIDCode()
        {
            if (_welraNordevice != null)
            {
                // Uses the same request byte, 0x84, as requestOmbType. Which parser handles the
                // reply depends on the state when it arrives.
                byte[] sequence = { 0x84 };
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(sequence);
                _welraNordevice.Transmit();
            }
        }
        #endregion

        /** function to start updateing the ombtype */
        private void requestOmbType()
        {
            // The reply is told apart by its length in handleOmbTypeUpdating.
            byte[] sequence = {0x84};

            if (_welraNordevice != null)
            {
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(sequence);
                _welraNordevice.Transmit();
            }
        }

        /** function to start updateing the version number */
        #region EldaTor
        public void requestingVersionNumber()
        {
            // Single-byte request 0x82. A null wrapped device fails the 'is' test and only prints
            // the console message.
            byte[] sequence = new byte[1];
            int counter = 0;
            sequence[counter++] = 0x82;
            
            if(_welraNordevice is IClassicDevice)
            {
                IClassicDevice dev = (IClassicDevice)_welraNordevice;
                if (dev.Commands != null)
                {
                    dev.Commands.SendSequence(sequence);
                    _welraNordevice.Transmit();
                }
            }
            else
            {
                System.Console.WriteLine("requestingVersionNumber(): _welraNorDevice is not an IClassicDevice");
            }
        }
        #endregion

        /** function to start updatign the rf-channel number */
        private void requestRFChannelNumber()
        {
            // Single-byte request 0x83, answered by a one-byte channel reply.
            byte[] sequence = { 0x83 };

            if (_welraNordevice != null)
            {
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(sequence);
                _welraNordevice.Transmit();
            }
        }

        private bool handleVersionNumberUpdating(IDevice dev, ITelegramType0 typ0)
        {
            // the reply to the version request, not e.g. an OMT's power-on
            if (typ0.Instruction != Type0_Instruction.XMT_ROUTER_INSTR)
                return false;
            // Major number from byte 1, minor from byte 0 padded to two digits: bytes {5, 2} give
            // "2.05" and {12, 3} give "3.12".
            Version = System.Convert.ToString(typ0.TelegramData[1]) + "." + string.Format("{0:00}", typ0.TelegramData[0]);
            return true;
        }

        private bool handleOmbTypeUpdating(IDevice dev, ITelegramType0 typ0)
        {
            // Always succeeds. A reply of at most two data bytes marks an old device, and the
            // device type is overwritten with one of two fixed numeric values chosen by that test.
            _isOldDevice = typ0.Data.RawDataLength <= 2;
            _devicetype = (DeviceType)(_isOldDevice ? 0xFF03 : 0xFF05);

            System.Console.WriteLine("OMB_TYPE:" + (_isOldDevice? "OMB" : "OMB2"));
            return true;
        }

       
        /** main workhorse to handle lince-updating **/
        private bool handleLicenseUpdating(IDevice dev, ITelegramType0 typ0)
        {
            // Accepts only a router-instruction reply of exactly 23 data bytes, so each inner
            // length check holds once this passes. Layout: bytes 4 to 15 are the internal id, byte
            // 19 the demo time, byte 20 the platform configuration, and bit 0 of byte 22 the demo
            // flag.
            if (typ0.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
            {
                if (typ0.Data.RawData.Length == 23)
                {
                    if (typ0.Data.RawData.Length > 19)
                    {
                        _demoTime = (int)(typ0.Data.RawData[19] * DEMOFACTOR);
                    }
                    if (typ0.Data.RawData.Length > 20)
                    {
                        byte platformConfig = typ0.Data.RawData[20];
                        _demoMode = ((typ0.Data.RawData[22] & 0x01) > 0);

                        // Bit 0x20 marks the low five bits as the child-device limit, 0 to 31. For
                        // example, 0x28 gives 8, while 0x08 leaves the limit unchanged.
                        if ((platformConfig & 0x20) > 0)
                        {
                            _maxNumberOfChildDevices = (platformConfig & 0x1F);
                            GenericEventArgs<int>.Raise(MaxNumberOfChildDevicesChanged, this, _maxNumberOfChildDevices);
                        }
                    }
                    if (typ0.Data.RawData.Length > 16)
                    {
                        // A fresh 12-byte array is filled from bytes 4 to 15, which InternalId
                        // then formats.
                        _internalId = new byte[12];
                        for (int i = 4; i < 16; i++)
                        {
                            _internalId[i - 4] = typ0.Data.RawData[i];
                        }
                    }

                    if(IDCodeAvailableEvent != null)
                    {
                        IDCodeAvailableEvent(this, null);
                    }
                   
                    
                    
                    return true;
                }

          }
            return false;
        }




        /// <summary>
        /// If the state change throws, the action is skipped. No request is then sent, and the
        /// machine waits in its old state for another telegram.
        /// </summary>
        private void updateAndSwitchToNextState(Stati newState, System.Action<object> newAction)
        {
            try
            {
                Status = newState;
            }
            catch (Exception e)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                return;
            }

            newAction(null);
        }


        private void actionUpdateRFChannelNumber(object o)
        {
            requestRFChannelNumber();
        }
        private void actionUpdateVersionNumber(object o)
        {
            requestingVersionNumber();
        }
        private void actionUpdateOmbType(object o)
        {
            requestOmbType();
        }

        /// <summary>
        /// Used where reaching normal needs no further request.
        /// </summary>
        private void actionSetNormalState(object o)
        {
        }


        /** out global entry point for rx-device-based states **/

        #region EldaTor

        private void onReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {

            // Telegrams that are not type 0, and host-login telegrams, are ignored. The rest are
            // dispatched by the state that was current when they arrived.
            Logger.log(Logger.Type.ReceivedTelegram, "onReceivedTelegram()!!!!!");
            System.Console.WriteLine("..................onReceivedTelegram");
            if (e.Telegram is ITelegramType0)
            {
                IDevice dev = (IDevice)sender;
                ITelegramType0 typ0 = (ITelegramType0)e.Telegram;

                if (typ0.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                {
                    System.Console.WriteLine("ignoring host login instruction: " + typ0.ToString());
                    
                }
                else
                {

                    System.Console.WriteLine("..................ROUTER_DEVICE_STATE:" + Status);
                    switch (Status)
                    {
                        // Only OMB and OMB_SLAVE leave uninitialized here. Any other type in this
                        // state ignores telegrams.
                        case Stati.uninitialized:
                            //start version number updating for omb and omb-slaves
                            if ((Devicetype == DeviceType.OMB) || (Devicetype == DeviceType.OMB_SLAVE))
                            {
                                updateAndSwitchToNextState(Stati.versionnumber_updating, this.actionUpdateVersionNumber);
                            }
                            break;
                        // A version reply moves OMB kinds on to the type query, and every other
                        // type straight to normal.
                        case Stati.versionnumber_updating:
                            //version number done...,
                            // next is omb type
                            if (handleVersionNumberUpdating(dev, typ0))
                            {
                                if (Devicetype == DeviceType.OMB ||
                                    Devicetype == DeviceType.OMB_2 ||
                                    Devicetype == DeviceType.OMB_SLAVE)
                                {
                                    updateAndSwitchToNextState(Stati.ombtype_updating, this.actionUpdateOmbType);
                                }
                                else
                                {
                                    updateAndSwitchToNextState(Stati.normal, this.actionSetNormalState);
                                }
                            }
                            break;
                        case Stati.rfchannelnumber_updating:
                            //rf channel number done... set to normal
                            if (processChannelUpdating(dev, typ0))
                            {
                                updateAndSwitchToNextState(Stati.normal, this.actionSetNormalState);
                            }
                            break;
                        // The type reply is handled for OMB and OMB_SLAVE, and a channel query
                        // follows it.
                        case Stati.ombtype_updating:
                            if ((Devicetype == DeviceType.OMB) || (Devicetype == DeviceType.OMB_SLAVE))
                            {
                                if (handleOmbTypeUpdating(dev, typ0))
                                {
                                    updateAndSwitchToNextState(Stati.rfchannelnumber_updating, this.actionUpdateRFChannelNumber);
                                }
                            }
                            break;
                        // While cable testing, licence-style replies still update demo, limit and
                        // id data, but the state does not change.
                        case Stati.cabletesting:
                            handleLicenseUpdating(dev, typ0);
                            break;
                        // Leaving license_updating raises LicenseUpdated and notifies the owning
                        // EldaTor that the device changed.
                        case Stati.license_updating:
                            if (handleLicenseUpdating(dev, typ0))
                            {
                                updateAndSwitchToNextState(Stati.normal, this.actionSetNormalState);
                                if (LicenseUpdated != null)
                                    LicenseUpdated(this, EventArgs.Empty);
                                _eldaTor.fireDeviceUpdatedEvent(this);
                            }
                            break;
                        // Covers normal and any other state: replies are parsed for licence data
                        // without a state change.
                        default:
                            handleLicenseUpdating(dev, typ0);
                            break;
                    }
                }
            }

        }
        #endregion

        /** demo mode **/

        #region EldaTor
        public void setDemoMode(bool onOff)
        {

            byte[] sequence;
            // A false flag sends {0x0F, 0x01, 0x00} and a true flag sends {0x0F, 0x00, 0x00}.
            if (onOff == false)
            {
                sequence = new byte[]{0x0F, 0x01, 0x00};
                
            }
            else
            {
                sequence = new byte[]{0x0F, 0x00, 0x00}; 
                
            }


            if (_welraNordevice is IClassicDevice)
            {
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(sequence);
                _welraNordevice.Transmit();
            }
            else
            {
                System.Console.WriteLine("setLED(): _welraNorDevice is not an IClassicDevice");
            }
        }
        #endregion

        /** set LED(n) **/

        public void setLED(byte ledNumber)
        {

            // Request {0x11, ledNumber, 0x00}, sent only when the wrapped device is an
            // IClassicDevice.
            byte[] sequence = new byte[3];
            int counter = 0;
            sequence[counter++] = 0x11;
            sequence[counter++] = ledNumber;
            sequence[counter++] = 0x00;
            
            if (_welraNordevice is IClassicDevice)
            {
                ((IClassicDevice)_welraNordevice).Commands.SendSequence(sequence);
                _welraNordevice.Transmit();
            }
            else
            {
                System.Console.WriteLine("setLED(): _welraNorDevice is not an IClassicDevice");
            }
        }

      

    }
}
