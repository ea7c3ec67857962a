/*
 * Steps through a field tutorial. Each ShowNextStep call hides the previous step's root, shows the
 * next one with its localized tip and returns its hint cells. Once past the last step, it
 * deactivates the tutorial object and reports the end.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TutorialStepObject
{
    public GameObject Root;
    public TextMeshController TextMesh;
    public LangElement Tip;
    public List<ItemCoords> HintCoords;
    public bool IsBonusSelect;
}

public class ShowTutorialResult
{
    public bool TutorialEnds;
    public List<ItemCoords> HintCoords;
}


public class FieldTutorial : MonoBehaviour
{
    public FieldTutorialType Type;
    public LangElement PostMessage = LangElement.tutorial_end;

    public TutorialStepObject[] Steps;
    private int _currentStep;


    public void SetScale(float scale)
    {
        foreach (var step in Steps)
        {
            // Bonus-select steps keep their scale; z stays 1.
            if (!step.IsBonusSelect)
            {
                step.Root.transform.localScale = new Vector3(scale, scale, 1);
            }
        }
    }

    public ShowTutorialResult ShowNextStep()
    {
        ShowTutorialResult result = new ShowTutorialResult();
        // _currentStep counts steps already shown, so it indexes the next one. With 3 steps, the
        // fourth call deactivates the object and returns TutorialEnds with null HintCoords.
        if (_currentStep < Steps.Length)
        {
            if (_currentStep > 0)
            {
                Steps[_currentStep - 1].Root.SetActive(false);
            }

            Steps[_currentStep].Root.SetActive(true);
            Steps[_currentStep].TextMesh.Text = LangManager.GetText(Steps[_currentStep].Tip);
            Steps[_currentStep].TextMesh.Commit();

            result.HintCoords = Steps[_currentStep].HintCoords;

            _currentStep++;
            result.TutorialEnds = false;
        }
        else
        {
            gameObject.SetActive(false);
            result.TutorialEnds = true;
        }
        return result;
    }

    public void HideCurrentStep()
    {
        // Step _currentStep - 1 is the one on screen; with none shown yet there is nothing to
        // hide.
        if (_currentStep > 0)
        {
            Steps[_currentStep - 1].Root.SetActive(false);
        }
    }
}
