using UnityEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;

public class FeedbackManager : MonoBehaviour
{
    /// <summary>
    /// Static field is never assigned in this class.
    /// </summary>
    public static FeedbackManager feedbackManager;

    [SerializeField] MMF_Player itemFeedback;

    // Start is called before the first frame update
    void Start()
    {

    }

    public void PlayItemFeedback()
    {
        // Throws if itemFeedback is not assigned in the inspector.
        itemFeedback.PlayFeedbacks();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
