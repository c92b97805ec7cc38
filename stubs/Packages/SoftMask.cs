// Stand-in for the UI Soft Mask package (Coffee.UISoftMask): a plain component; there is no drawing.
namespace Coffee.UISoftMask
{
    public class SoftMask : UnityEngine.MonoBehaviour
    {
    }
}
