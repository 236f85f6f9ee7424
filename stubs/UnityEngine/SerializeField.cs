// Stand-in for UnityEngine.SerializeField: marks a private field as saved by JsonUtility, Instantiate and the scene data.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
