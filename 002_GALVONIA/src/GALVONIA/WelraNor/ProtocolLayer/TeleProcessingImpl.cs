/*
 * Sits between an IProtocolHandler and the upper layers in both directions. Outgoing telegrams go
 * through Send, which splits ones that are not valid as a whole. Hermes command blocks are packed
 * into HERMES_DATA_INSTR type-0 telegrams. Incoming telegrams arrive on the handler's callback,
 * are logged, and are queued. A background worker drains the queue and routes each telegram either
 * to Received (Hermes data) or to ReceivedTelegram. The queue, its AutoResetEvent and the quit
 * flag are the state shared between the callback and the worker, and Dispose uses them to stop the
 * worker.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;

using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;

//- NLOG-ADD
using NLog;
//- NLOG-ADD

namespace GALVONIA.WelraNor.ProtocolLayer
{
	/// <summary>
	/// Telegram processing layer on top of a protocol handler.
	/// </summary>
	internal class TeleProcessingImpl: IOMComm, IOMCommOut, IOMCommIn, IHermesCommChannel, IHermesComm, IDisposable
	{
		//- NLOG-ADD
		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.TeleProcessingImpl");
		//- NLOG-ADD
				

		#region Events
		public event System.EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

		public event System.EventHandler Connected;

		public event System.EventHandler<ErrorProviderEventArgs> ErrorProvider;
		#endregion

		#region Members
		/// <summary>
		/// Owned by this object: Dispose unsubscribes from it, disposes it and sets it to null.
		/// </summary>
		protected IProtocolHandler _ProtocolHandler;

		/// <summary>
		/// Flag to prevent multiple disposing of object
		/// </summary>
		private bool _isDisposed = false;

		/// <summary>
		/// Receive telegram transmitter buffer
		/// </summary>
		private Queue<ReceivedTelegramEventArgs> _inputTeleBuffer = new Queue<ReceivedTelegramEventArgs>();
		/// <summary>
		/// Set on every enqueue and once at shutdown. Several Sets before the worker wakes collapse
		/// into one wake-up, so the worker drains the whole queue on each wake.
		/// </summary>
		AutoResetEvent _inTeleTransmitterAction = new AutoResetEvent(false);
		Thread _intTeleTransmitter;
		/// <summary>
		/// Volatile so the worker sees the write from Dispose without taking a lock.
		/// </summary>
		volatile bool _quitInTeleTransmitter = false;
		#endregion

		/// <summary>
		/// Creates the Tele layer for communication with the serial interface.
		/// After creating this you will need to call open in order to start
		/// communication through the serial port.
		/// </summary>
		/// <param name="protocolHandler">this handler must handle the encoding and decoding of protocol layer. Es: Asynchronous/Synchronous</param>
		internal TeleProcessingImpl(IProtocolHandler protocolHandler)
		{
			// Any exception here is logged as Fatal and swallowed, so the constructor can return a
			// partly initialised object.
			try
			{
				_logger.Debug("TeleProcessingImpl.TeleProcessingImpl start; protocolHandler={0}", protocolHandler);
				_ProtocolHandler = protocolHandler;
				_ProtocolHandler.ReceivedTelegram += new ReceivedTelegram_Delegate(_ProtocolHandler_ReceivedTelegram);
				_ProtocolHandler.Connected += new Connected_Delegate(_ProtocolHandler_Connected);
				_ProtocolHandler.ErrorProvider += new ErrorProvider_Delegate(_ProtocolHandler_ErrorProvider);

				// Background thread, so it does not keep the process alive. It is started before
				// the handler's Init is called.
				_intTeleTransmitter = new Thread(new ThreadStart(InTeleTransmitter_Worker));
				_intTeleTransmitter.IsBackground = true;
				_intTeleTransmitter.Start();

				_ProtocolHandler.Init();
				_logger.Debug("TeleProcessingImpl.TeleProcessingImpl end");
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl.TeleProcessingImpl {0}", ex);
			}
		}

		/// <summary>
		/// Finalizer path. An explicit Dispose calls SuppressFinalize, so this runs only if Dispose
		/// was never called or failed before reaching that call.
		/// </summary>
		~TeleProcessingImpl()
		{
			try
			{
				Dispose();
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl.~TeleProcessingImpl {0}", ex);
			}
		}
		#region Interface IOMComm

		#region IOMCommOut
		/// <summary>
		/// Sends a valid implementation of <code>ITelegram</code> to the underlying drivers.
		/// </summary>
		/// <param name="tele">The <code>ITelegram</code> object to be send</param>
		public void Send(ITelegram tele)
		{
			// Every exception, including the one thrown below for an unsplittable telegram, is
			// logged and swallowed, so callers never see Send fail.
			try
			{
				if (_logger.IsDebugEnabled)
					_logger.Debug("TeleProcessingImpl.Send start; tele=" + tele);
				// is this "normal" size ?
				if (tele.IsValid)
				{
					_ProtocolHandler.Send(tele);
				}
				else // no - we must split - we only split each command because of stupid Galvonia errors...
				{
					// A null result means the telegram cannot be split into valid parts. Otherwise
					// each part is handed to the handler in list order.
					IList<ITelegram> teles = tele.Split();
					if (teles == null)
					{
						string msg = "An internal command was to long to be transmittable in an ITelegramType0!!!!";
						System.Diagnostics.Debug.Assert(false, msg);
						throw new Exception(msg);
					}
					foreach (ITelegram subTele in tele.Split())
						_ProtocolHandler.Send(subTele);
				}
				_logger.Debug("TeleProcessingImpl.Send end");
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl.Sendl {0}", ex);
			}
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// Detaches from the protocol handler and stops the receive worker thread.
		/// </summary>
		public void Dispose()
		{
			// The flag is set before any work, so a later call (for example from the finalizer)
			// does nothing even if this call throws. The flag is not synchronised.
			if (!_isDisposed)
			{
				_isDisposed = true;
				try
				{
					_logger.Debug("TeleProcessingImpl.Dispose start");
					// Ensure that we release unmanaged resources on all added "listener" objects
					if (_ProtocolHandler != null)
					{
						// Removing a newly created delegate works because delegate equality
						// compares the target and the method, not the instance.
						_ProtocolHandler.ReceivedTelegram -= new ReceivedTelegram_Delegate(_ProtocolHandler_ReceivedTelegram);
						_ProtocolHandler.Connected -= new Connected_Delegate(_ProtocolHandler_Connected);
						_ProtocolHandler.ErrorProvider -= new ErrorProvider_Delegate(_ProtocolHandler_ErrorProvider);
						_ProtocolHandler.Dispose();
						_ProtocolHandler = null;
					}

					//Let the threads die gracefully...
					_quitInTeleTransmitter = true;
					// The quit flag is written before Set, so the woken worker sees it and leaves
					// its loop.
					_inTeleTransmitterAction.Set();

					// ... sleep a little bit...
					if (!_intTeleTransmitter.Join(1000))
						_intTeleTransmitter.Abort();

					// Reached only if nothing above threw. After a failure, the finalizer stays
					// registered, but the flag makes its Dispose call a no-op.
					System.GC.SuppressFinalize(this);
					_logger.Debug("TeleProcessingImpl.Dispose end");
				}
				catch (Exception ex)
				{
					_logger.Fatal("TeleProcessingImpl.Dispose {0}", ex);
				}
			}
		}
		#endregion

		#endregion

		#region Protocol Layer Events
		private void _ProtocolHandler_ReceivedTelegram(ReceivedTelegram_EventArgs e)
		{
			try
			{
				bool isSpecial = false;
				// The substitute applies only when the instruction is TAG_DATA_INSTR and the first
				// data byte is 0xfd. The substitute telegram is used only for the log line; the
				// received telegram itself is queued unchanged.
				if (e.Telegram.Instruction == Type0_Instruction.TAG_DATA_INSTR)
					if (e.Telegram.TelegramData[0] == 0xfd)
						isSpecial = true;
				if (isSpecial)
				{
					// Build special info message so that encrypted content is not logged
					byte[] bytes = new byte[] { (byte) 'E', (byte) 'N', (byte) 'C', (byte) 'R', (byte) 'Y', (byte) 'P', (byte) 'T', (byte) 'E', (byte) 'D',
					(byte) ' ', (byte) 'I', (byte) 'N', (byte) 'F', (byte) 'O', (byte) 'R', (byte) 'M', (byte) 'A', (byte) 'T', (byte) 'I', (byte) 'O', (byte) 'N' };
					ITelegramType0 tmpl = new TelegramType0Impl();
					tmpl.Instruction = e.Telegram.Instruction;
					tmpl.TelegramNumber = e.Telegram.TelegramNumber;
					tmpl.Data.Add(ProtocolFactory.CreateCommand(bytes));
					_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram start; tele={0}", tmpl);
				}
				else
					_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram start; tele={0}", e.Telegram);
				// Enqueue and Set happen under the same lock the worker uses to dequeue.
				lock (_inputTeleBuffer)
				{
					_inputTeleBuffer.Enqueue((ReceivedTelegramEventArgs)e);
					_inTeleTransmitterAction.Set();
				}
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram end");
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_ReceivedTelegram {0}", ex);
			}
		}

		/// <summary>
		/// Each wake-up checks the quit flag, then drains: dequeue under the lock, deliver outside
		/// it. That way slow subscribers do not block the protocol callback from enqueuing. The
		/// drain ends when the queue is empty or the quit flag is set.
		/// </summary>
		private void InTeleTransmitter_Worker()
		{
			try
			{
				while (true)
				{
					if (_inTeleTransmitterAction.WaitOne())
					{
						if (_quitInTeleTransmitter)
							break;
						ReceivedTelegramEventArgs tele = null;
						do
						{
							lock (_inputTeleBuffer)
							{
								if (_inputTeleBuffer.Count > 0) tele = _inputTeleBuffer.Dequeue(); else break;
							}
							// While ReceivedTelegram has no subscriber, dequeued telegrams are
							// discarded, including those that OnReceivedTelegram would route to
							// Received.
							if (ReceivedTelegram != null && tele != null) // guardian
							{
								// A subscriber exception is logged and reported through
								// ErrorProvider. Draining then continues with the next telegram.
								try
								{
									OnReceivedTelegram(tele.Telegram);
								}
								catch (Exception subEx)
								{
									_logger.Fatal("TeleProcessingImpl.InTeleTransmitter_Worker - EXCEPTION: ex=" + subEx.ToString());
									if (ErrorProvider != null)
										ErrorProvider(this, new ErrorProviderEventArgs(subEx));
								}
							}
						}
						while ((tele != null) && !_quitInTeleTransmitter);
					}
				}
			}
			catch (Exception ex)
			{
				// An exception reaching here ends the worker for good; later telegrams are
				// queued but never delivered.
				_logger.Fatal("TeleProcessingImpl.InTeleTransmitter_Worker - EXCEPTION: ex=" + ex.ToString());
				if (ErrorProvider != null)
				{
					ErrorProviderEventArgs e = new ErrorProviderEventArgs(ex);
					ErrorProvider(this, e);
				}
			}
		}

        /// <summary>
        /// Routes a telegram. A type-0 telegram goes to Received if its instruction is
        /// HERMES_DATA_INSTR, or if it is GALVONIA_POWER_ON_INSTR with data byte 2 equal to 0xE0.
        /// Anything else goes to ReceivedTelegram. Example: a power-on telegram with
        /// TelegramData[2] == 0xE0 raises ClientConnected with its serial number, then Received
        /// with its command blocks, and never reaches ReceivedTelegram.
        /// </summary>
        private void OnReceivedTelegram(ITelegram telegram)
        {
            if (telegram is ITelegramType0)
            {
                ITelegramType0 tele = (ITelegramType0)telegram;

                // Might be a Hermes message transferred in the 0-telegram format
                if (tele.Instruction == Type0_Instruction.HERMES_DATA_INSTR ||
                    (tele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR && tele.TelegramData[2] == 0xE0))
                {
                    // ClientConnected is raised before Received for the same telegram.
                    if (tele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
                        OnClientConnected(tele.SerialNumber);


                    // The command blocks are extracted even when Received has no subscriber, and
                    // the telegram is still consumed.
                    IList<RawCommandBlock> strippedTele = RawCommandBlock.GetCommandBlocks(tele);

                    if (Received != null)
                    {
                        Received(this, new CommandBlocksReceivedEventArgs(tele.SerialNumber, strippedTele));
                    }
                    return; // don't forward telegram
                }
            }

            ReceivedTelegram(this, new ReceivedTelegramEventArgs(telegram));
        }

        private void OnClientConnected(int serialNumber)
        {
            if (ClientConnected != null)
                ClientConnected(this, new ClientConnectedEventArgs(serialNumber));
        }

		/// <summary>
		/// Passes the handler's connect notification up with the same args, with this object as
		/// sender.
		/// </summary>
		private void _ProtocolHandler_Connected(EventArgs e)
		{
			try
			{
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_Connected start");
				if (Connected != null)
				{
					this.Connected(this, e);
				}
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_Connected end");
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_Connected {0}", ex);
			}
		}

		/// <summary>
		/// Passes the handler's error args through unchanged. The info log is written only when a
		/// subscriber received them.
		/// </summary>
		private void _ProtocolHandler_ErrorProvider(ErrorProviderEventArgs e)
		{
			try
			{
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ErrorProvider start; exception={0}", e.Exception);
				if (ErrorProvider != null)
				{
					ErrorProvider(this, e);
					_logger.Info("TeleProcessingImpl._ProtocolHandler_ErrorProvider ErrorInfo sent; msg={0}", e.ErrorMessage);
				}
				_logger.Debug("TeleProcessingImpl._ProtocolHandler_ErrorProvider end");
			}
			catch (Exception ex)
			{
				_logger.Fatal("TeleProcessingImpl._ProtocolHandler_ErrorProvider {0}", ex);
			}
		}

		#endregion

        /// <summary>
        /// Packs command blocks into as many HERMES_DATA_INSTR telegrams addressed to receiverId as
        /// the packetizer yields. Each telegram is sent through Send(ITelegram), so the splitting
        /// rules there still apply.
        /// </summary>
        public void Send(int receiverId, IEnumerable<RawCommandBlock> commandBlocks)
        {
            // - Pack tele with protocol data
            BlockPacketizer packetizer = new BlockPacketizer();
            packetizer.Enqueue(commandBlocks);
            while (!packetizer.IsEmpty)
            {
                // 64 is only the starting capacity. The list grows as GetPacket appends to it.
                List<byte> packet = new List<byte>(64);

                packet.Add(0x00); // TEL MODE = 0 for all Galvonia Hermes telegrams

                // Appends the next packet content after the leading mode byte. The loop stops once
                // the packetizer reports empty.
                packetizer.GetPacket(packet, 237);

                ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(receiverId, Type0_Instruction.HERMES_DATA_INSTR);

                ICommandList commandList = ProtocolFactory.CreateCommandList();
                ICommand command = ProtocolFactory.CreateCommand(packet);
                commandList.Add(command);

                // One command holds the whole packet, so each telegram carries exactly one
                // command.
                tele.Data = commandList;

                this.Send(tele);
            }
        }

        public event System.EventHandler<Utils.Hermes.CommandBlocksReceivedEventArgs> Received;

        public void DisconnectClient(int serialNumber)
        {
        }

        public event System.EventHandler<Utils.Hermes.ClientConnectedEventArgs> ClientConnected;
    }
}
