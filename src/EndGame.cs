/*
 * Plays the end-game sequence on the object tagged EndGameSequence at any upgrade level; if the
 * object or its component is missing, Execute does nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/EndGame")]
public class EndGame : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("EndGameSequence");
        if (go == null)
        {
            return;
        }

        EndGameSequence seq = go.GetComponent<EndGameSequence>();
        if (seq == null)
        {
            return;
        }

        seq.Play();
    }
}
