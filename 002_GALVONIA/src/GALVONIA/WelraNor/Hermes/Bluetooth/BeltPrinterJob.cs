/*
 * Ties one belt printer job to its printer: it listens to the printer's Result event, re-raises
 * each result as its own Completed event, and on close finalizes its commands and stops listening.
 */
using System;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    class BeltPrinterJob : Job<BeltPrinterCommands, IBeltPrinterCommands, BeltprinterEventArgs>, IBeltPrinterJob

    {
        internal BeltPrinterJob(BeltPrinter printer, IHermesDevice device, IBTService btService)
            : base(printer, device, btService)
        {
            _printer.Result += new EventHandler(_printer_Result);
        }

        void _printer_Result(object sender, EventArgs e)
        {
            this.OmCompleted((BeltprinterEventArgs)e);
            return;
            }

        /// <summary>
        /// Order matters: the commands are closed and the closed event is raised, which lets the
        /// printer accept a new job, before the Result handler is detached.
        /// </summary>
        internal override void OnJobClose()
        {
            ((BeltPrinterCommands)Commands).Close();
            base.OnJobClose();
            
            _printer.Result -= new EventHandler(_printer_Result);
        }
        
    }
}
