// Stands in for the NI-VISA .NET sessions (NationalInstruments.Visa.UsbSession and its base),
// which no registry serves: a plain device session with message-based raw I/O and no instrument
// behind it.
using System;

namespace NationalInstruments.Visa
{
    public class Session : IDisposable
    {
        public Session(string resourceName)
        {
            ResourceName = resourceName;
        }

        public string ResourceName { get; }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class UsbSession : Session
    {
        public UsbSession(string resourceName) : base(resourceName)
        {
            RawIO = new MessageBasedRawIO(this);
        }

        public MessageBasedRawIO RawIO { get; }
    }

    /// <summary>
    /// Raw message I/O of a session. No instrument answers behind this stand-in, so a write is
    /// accepted and a read times out as VISA does when no reply comes.
    /// </summary>
    public class MessageBasedRawIO
    {
        private readonly Session session;

        internal MessageBasedRawIO(Session session)
        {
            this.session = session;
        }

        public void Write(string message)
        {
            if (session.IsDisposed)
                throw new ObjectDisposedException(session.ResourceName);
        }

        public string ReadString()
        {
            if (session.IsDisposed)
                throw new ObjectDisposedException(session.ResourceName);
            throw new TimeoutException("VISA: timeout expired before operation completed (" + session.ResourceName + ")");
        }
    }
}
