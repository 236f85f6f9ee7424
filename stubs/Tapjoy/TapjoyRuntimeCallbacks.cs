// Stand-in for TapjoyUnity.TapjoyRuntimeCallbacks (from TapjoyUnity.dll): the component the SDK asks for the Fyber user id.
using UnityEngine;

namespace TapjoyUnity
{
    public class TapjoyRuntimeCallbacks : MonoBehaviour
    {
        public virtual string GetFyberUserId()
        {
            return null;
        }
    }
}
