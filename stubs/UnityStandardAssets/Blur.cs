// Stand-in for Unity Standard Assets' Blur image effect: a component that draws nothing.
namespace UnityStandardAssets.ImageEffects
{
	public class Blur : UnityEngine.MonoBehaviour
	{
	}
}
