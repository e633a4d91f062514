/*
 * Declares a named-pipe WCF contract for sending a string from one program instance to another.
 * The same class acts as host or client, depending on isHost passed to the base.
 */
using System;
using System.ServiceModel;
using Solmevel.ServiceModel;

namespace Solmevel
{
    [ServiceContract(Namespace = "http://www.vendor.example/faceapp/interprocesscommunication")]
    public interface IInterComm
    {
        [OperationContract]
        void Notify(string data);
    }

    internal class InterComm : WcfSingletonServiceBase<IInterComm, NetNamedPipeBinding>, IInterComm
    {
        public event EventHandler<OnNotifyEventArgs> OnNotify;

        public InterComm(bool isHost, string pipe)
            : base(isHost, false, pipe, null, new ServiceOptionsClass() { IncludeExceptionDetail = true })
        { }

        public void Notify(string data)
        {
            // On the host, the call raises OnNotify locally. On a client, the call goes through
            // Channel to the host, where it arrives in this same method and takes the host branch.
            if (IsHost)
            {
                if (OnNotify != null)
                {
                    OnNotify(this, new OnNotifyEventArgs(data));
                }

            }
            else
            {
                Channel.Notify(data);
            }
        }
    }

    public class OnNotifyEventArgs : HostOperationEventArgs
    {
        public OnNotifyEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

}
