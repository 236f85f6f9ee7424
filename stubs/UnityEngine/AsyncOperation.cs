// Stand-in for UnityEngine.AsyncOperation, ResourceRequest and AssetBundleCreateRequest: loads that finish on a later frame.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		internal int m_startFrame;
		internal Action m_complete;

		internal AsyncOperation()
		{
			m_startFrame = Time.frameCount;
		}

		// A scene load holds at 0.9 until allowSceneActivation is true.
		public float progress
		{
			get { return m_progress; }
		}

		public bool allowSceneActivation { get; set; } = true;

		// Called on the frame loop: finishes the load once at least one frame has passed. Returns true when done.
		internal virtual bool advance()
		{
			if (Time.frameCount <= m_startFrame)
			{
				return false;
			}
			if (m_complete != null)
			{
				m_complete();
			}
			m_progress = 1f;
			m_isDone = true;
			return true;
		}
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_asset;

		public Object asset
		{
			get { return m_asset; }
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_assetBundle;

		public AssetBundle assetBundle
		{
			get { return m_assetBundle; }
		}
	}
}
