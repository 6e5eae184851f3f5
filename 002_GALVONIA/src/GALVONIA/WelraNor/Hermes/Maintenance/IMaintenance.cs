/*
 * Disposable maintenance service with four groups of members. Update download control covers
 * start, finish with a path, abort with a reason byte and a progress percentage. Setup dialogs
 * report through SetupExited, and messaging reports through MessageReceived. Restarting and
 * setting or getting the UID complete the service, with UidReceived answering GetUid.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    internal interface IMaintenance : Hermes.IHermesService, IDisposable
    {
        void StartUpdateDownload();
        void UpdateDownloadFinished(string path);
        void AbortUpdateDownload(byte reason);
        void UpdateDownloadProgress(byte percent);

        void ShowSetup(SetupDialogId1 id1, SetupDialogId2 id2);
        event EventHandler<SetupExitedEventArgs> SetupExited;

        void EnableMessaging();
        void SendMessage(string address, string text);
        event EventHandler<ReceivedMessageEventArgs> MessageReceived;

        void RestartSol();
        void SetUid(IList<byte> uid);
        void GetUid();
        event EventHandler<UidReceivedEventArgs> UidReceived;
    }
}
