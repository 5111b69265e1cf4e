using UnityEngine;

public class AnimatorEvents : MonoBehaviour
{
    public void SetBool(ref AnimatorVariable variable, bool value) => GetComponent<Animator>().SetBool(variable.Name, value);

    public void SetFloat(ref AnimatorVariable variable, float value) => GetComponent<Animator>().SetFloat(variable.Name, value);
}
