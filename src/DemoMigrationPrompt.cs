/*
 * Shows a one-time popup on non-demo builds when the save holds progress, letting the player keep
 * it or reset. Start returns on demo builds. Otherwise it finds SaveSystem by tag and starts
 * Setup, which waits for the UI root and looks up the panel and buttons. Setup then either hides
 * the panel, marking the prompt seen, or registers click handlers and shows it. Continue marks the
 * prompt seen and hides it. Reset wipes the save, marks it seen and reloads the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

public class DemoMigrationPrompt : MonoBehaviour
{
    [SerializeField] UIDocument popupUI;
    [SerializeField] GameManager gameManager;
    SaveSystem saveSystem;
    VisualElement panel;
    Button continueButton;
    Button resetButton;

    void Start()
    {
        // A null gameManager counts as a non-demo build, so the prompt still runs.
        if (gameManager != null && gameManager.DemoBuild)
            return;

        saveSystem = GameObject.FindGameObjectWithTag("SaveSystem").GetComponent<SaveSystem>();

        StartCoroutine(Setup());
    }

    IEnumerator DisablePopup()
    {
        if (popupUI == null) yield break;

        VisualElement root = null;
        // rootVisualElement can be null before the UIDocument is ready, so the loop waits one
        // frame per try.
        while (root == null)
        {
            root = popupUI.rootVisualElement;
            if (root == null)
                yield return null;
        }

        VisualElement panel = root.Q<VisualElement>("panel");
        if (panel != null)
            panel.style.display = DisplayStyle.None;

        popupUI.gameObject.SetActive(false);
    }

    IEnumerator Setup()
    {
        if (popupUI == null) yield break;

        VisualElement root = null;
        while (root == null)
        {
            root = popupUI.rootVisualElement;
            if (root == null)
                yield return null;
        }

        panel = root.Q<VisualElement>("panel");
        continueButton = root.Q<Button>("continue");
        resetButton = root.Q<Button>("reset");

        if (panel == null)
            yield break;

        SaveData saveData = saveSystem.Load();
        // The prompt is also marked seen when there is no progress, so progress made later never
        // shows it.
        if (saveData.seenDemoMigrationPrompt || !HasDemoProgress(saveData))
        {
            if (!saveData.seenDemoMigrationPrompt)
                saveSystem.MarkDemoMigrationPromptSeen();

            panel.style.display = DisplayStyle.None;
            yield break;
        }

        if (continueButton != null)
            continueButton.RegisterCallback<ClickEvent>(OnContinue);

        if (resetButton != null)
            resetButton.RegisterCallback<ClickEvent>(OnReset);

        panel.style.display = DisplayStyle.Flex;
    }

    bool HasDemoProgress(SaveData saveData)
    {
        if (saveData == null)
            return false;

        foreach (UpgradeState state in saveData.upgradeStates)
        {
            // Only the first entry with id 0 decides. Level 3 returns true; level 2 returns false.
            if (state.id == 0)
                return state.currentLevel > 2;
        }

        return false;
    }

    void OnContinue(ClickEvent evt)
    {
        saveSystem.MarkDemoMigrationPromptSeen();
        panel.style.display = DisplayStyle.None;
    }

    void OnReset(ClickEvent evt)
    {
        saveSystem.ResetSave();
        saveSystem.MarkDemoMigrationPromptSeen();
        ReloadScene();
    }

    void ReloadScene()
    {
        // Static fields keep their values across LoadScene, so these flags are cleared by hand
        // first.
        SeaManager.AtSea = false;
        SkillTreeManager.SkillTreeOpen = false;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
