/*
 * Shows the event's intro or closing message with a matching flower animation, and closes through
 * BaseWindow when the close button is pressed.
 */
using UnityEngine;

public class FlowerEventInfoWindow : BaseWindow
{
	public tk2dUIItem CloseButton;
	public TextMeshController Header;
	public TextMeshController Message;
	public tk2dSpriteAnimator FlowerAnimator;

	private const string FLOWER_STAGE_0 = "Briefing";
	private const string FLOWER_STAGE_1 = "Harvest";

    public GameObject[] windowTexts;

	public void Init(int flowerStage)
	{
		Message.Text = GetMessageByStageNumber(flowerStage);
		Message.Commit();
		InitFlowerAnimation(flowerStage);
        // Every object in windowTexts must carry a TextMeshController, because GetComponent's
        // result is used without a check.
        foreach (var obj in windowTexts)
        {
            obj.GetComponent<TextMeshController>().ChangeFontOfText();
        }
    }

	private string GetMessageByStageNumber(int flowerStage)
	{
		// Any stage other than 1 shows the briefing text, but only stages 0 and 1 start an
		// animation.
		switch (flowerStage)
		{
			case 0:
				return LangManager.GetText(LangElement.flower_event_briefing);
			case 1:
				return LangManager.GetText(LangElement.flower_event_debriefing);
			default:
				return LangManager.GetText(LangElement.flower_event_briefing);
		}
	}

	private void InitFlowerAnimation(int stage)
	{
		switch (stage)
		{
			case 0:
				FlowerAnimator.Play(FLOWER_STAGE_0);
				break;
			case 1:
				FlowerAnimator.Play(FLOWER_STAGE_1);
				break;
		}
	}

	private void OnEnable()
	{
		CloseButton.OnClickUIItem += OnCloseButtonPressed;
	}

	private void OnDisable()
	{
		CloseButton.OnClickUIItem -= OnCloseButtonPressed;
	}

	private void OnCloseButtonPressed(tk2dUIItem obj)
	{
		OnWindowClose();
	}
}
