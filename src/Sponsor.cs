using System;
using System.Runtime.Remoting.Lifetime;

namespace ColossalFramework
{
	/// <summary>
	/// Keeps a remoted object alive for as long as the sponsor is held: its lease is renewed on request until
	/// Dispose. A local object is just held.
	/// </summary>
	public sealed class Sponsor<T> : MarshalByRefObject, ISponsor, IDisposable where T : class
	{
		private T m_Instance;
		private ILease m_Lease;

		public Sponsor(T instance)
		{
			m_Instance = instance;
			MarshalByRefObject remoted = instance as MarshalByRefObject;
			if (remoted != null && System.Runtime.Remoting.RemotingServices.IsTransparentProxy(remoted))
			{
				m_Lease = remoted.GetLifetimeService() as ILease;
				if (m_Lease != null)
					m_Lease.Register(this);
			}
		}

		public T instance
		{
			get { return m_Instance; }
		}

		public TimeSpan Renewal(ILease lease)
		{
			return m_Instance != null ? lease.InitialLeaseTime : TimeSpan.Zero;
		}

		public void Dispose()
		{
			if (m_Lease != null)
				m_Lease.Unregister(this);
			m_Lease = null;
			m_Instance = null;
		}
	}
}
