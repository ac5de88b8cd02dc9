// Stand-in for DynamicBone (the springy bone component the game ships), for running Rain Cycler without the game.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public enum UpdateMode
    {
        Normal,
        AnimatePhysics,
        UnscaledTime,
        Default
    }

    public Transform m_Root;
    public float m_UpdateRate = 60f;
    public UpdateMode m_UpdateMode = UpdateMode.Default;
    public float m_Damping = 0.1f;
    public AnimationCurve m_DampingDistrib;
    public float m_Elasticity = 0.1f;
    public AnimationCurve m_ElasticityDistrib;
}
