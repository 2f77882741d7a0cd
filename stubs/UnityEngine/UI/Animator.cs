// Stand-in for Unity's UnityEngine.Animator (plain, headless): no animation; a current state name that CrossFade and SetTrigger change at once.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;

        internal AnimatorStateInfo(string name)
        {
            m_Name = name;
        }

        /// <summary>Matches "State" or "Layer.State".</summary>
        public bool IsName(string name)
        {
            if (m_Name == null || name == null) return false;
            return name == m_Name || name.EndsWith("." + m_Name);
        }
    }

    /// <summary>
    /// With no controller assets, a trigger's name is taken as the state it leads to.
    /// </summary>
    public sealed class Animator : Behaviour
    {
        private string m_State = "";

        public void SetTrigger(string name)
        {
            m_State = name;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            m_State = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_State);
        }
    }
}
