using System.Collections;
using UnityEngine;

namespace Keno
{
	// Waits for a WWW like a coroutine, but gives up after a timeout in seconds
	public class WWWRequest : IEnumerator
	{
		private WWW m_WWW;
		private float m_Timeout;
		private float m_ElapsedTime = 0;
		private bool m_IsCompleted = false;

		public WWWRequest(WWW www, float timeout)
		{
			m_WWW = www;
			m_Timeout = timeout;
		}

		// Finished before the timeout
		public bool IsCompleted
		{
			get { return m_IsCompleted; }
		}

		// Finished before the timeout and without an error
		public bool IsSuccess
		{
			get { return IsCompleted && string.IsNullOrEmpty(m_WWW.error); }
		}

		public string Text
		{
			get { return m_WWW.text; }
		}

		public byte[] Bytes
		{
			get { return m_WWW.bytes; }
		}

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			if (m_WWW.isDone)
			{
				m_IsCompleted = true;
				return false;
			}
			m_ElapsedTime += Time.deltaTime;
			return m_ElapsedTime < m_Timeout;
		}

		// Releases the WWW; called once the request's result has been read
		public void Reset()
		{
			m_WWW.Dispose();
		}
	}
}
