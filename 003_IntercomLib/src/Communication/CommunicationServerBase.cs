/*
 * Abstract base for transport servers. A subclass supplies its name and connection type,
 * init/start/stop hooks and a connect-by-address method. The blocking queue of accepted
 * connections is shared with the constructor's caller.
 */
using System.Collections.Concurrent;

namespace IntercomLib.Communication
{
   public abstract class CommunicationServerBase
   {
       private readonly BlockingCollection<ConnectedRemoteDevice> _connectionQueue;

       protected CommunicationServerBase(BlockingCollection<ConnectedRemoteDevice> connectionQueue)
       {
           _connectionQueue = connectionQueue;
       }

       public abstract void Init();
       public abstract void Start();
       public abstract void Stop();
       public abstract string Name { get; }
       public abstract ConnectionType ConnectionType { get; }
       public abstract ConnectDeviceResult ConnectDevice(string deviceAddress);

       /// <summary>
       /// Subclasses hand connections to the queue's consumer here; UsbCommunicationServer returns
       /// its connection through ConnectDeviceResult instead.
       /// </summary>
       protected void AddConnectionToQueue(ConnectedRemoteDevice connectedRemoteDevice)
       {
           _connectionQueue.Add(connectedRemoteDevice);
       }
   }
}
