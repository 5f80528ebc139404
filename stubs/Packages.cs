// Stand-ins for Unity packages (TextMesh Pro, Cinemachine, Barracuda): not the packages, only the members
// that the game calls.
namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
    }

    public class TMP_Dropdown : UnityEngine.Behaviour
    {
        public int value;
    }

    /// <summary>An input field calls Validate for each typed character; (char)0 rejects it.</summary>
    public abstract class TMP_InputValidator
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : UnityEngine.MonoBehaviour { }
}

namespace Unity.Barracuda
{
    public class NNModel : UnityEngine.Object { }
}
