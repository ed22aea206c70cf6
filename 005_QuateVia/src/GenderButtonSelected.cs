/*
 * Copies the sibling Toggle's isOn into the Animator's isOn bool on enable, at start and whenever
 * ButtonSelected is called.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Toggle), typeof(Animator))]
public class GenderButtonSelected : MonoBehaviour
{
    private Animator animator;
    private Toggle toggle;

    private static readonly int PARAM_IS_ON = Animator.StringToHash("isOn");


    void Awake()
    {
        animator = GetComponent<Animator>();
        toggle = GetComponent<Toggle>();
    }

    void OnEnable()
    {
        animator.SetBool(PARAM_IS_ON, toggle.isOn);
    }

    void Start()
    {
        if (toggle.isOn)
        {
            // Jumps straight to the Selected state, so a toggle that starts on shows as selected
            // without a transition.
            animator.Play("Selected");
        }

        ButtonSelected(toggle.isOn);
    }

    public void ButtonSelected(bool value)
    {
        animator.SetBool(PARAM_IS_ON, value);
    }

}
