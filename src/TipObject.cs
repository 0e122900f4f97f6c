/*
 * Holds one tutorial tip: its text, the object it points at, the object to highlight, a delay
 * value, a smile value and a clickable flag. Targets can be given either as GameObject references
 * or as names. A stored name wins over a reference and is resolved with GameObject.Find on every
 * call, so it can reach objects created after the tip and returns null when no active object has
 * that name.
 */
using Resources.Scripts.Controls.Learning;
using UnityEngine;
using UnityEngine.UI;

public class TipObject
{
	private string helpText;
	private string targetObject;
	private string highlightingObject;
	private float tipSleep;
	private readonly bool isClickableFlag;
	private SmileEnum smile;
    private readonly GameObject targetGameObject;
    private readonly GameObject highlitedGameObject;

    public TipObject(string text, GameObject targetGameObject, string highlightingObject = "",
        float tipSleep = 0.0f, bool isClickableFlag = true, SmileEnum smile = SmileEnum.defaultValue)
    {
        helpText = text;
        this.targetGameObject = targetGameObject;
        // An empty highlight name means the target itself is highlighted; otherwise the name is
        // stored and looked up on demand.
        if (string.IsNullOrEmpty(highlightingObject))
        {
            highlitedGameObject = targetGameObject;
        }
        else
        {
            this.highlightingObject = highlightingObject;
        }
        this.tipSleep = tipSleep;
        this.isClickableFlag = isClickableFlag;
        this.smile = smile;
    }

    /// <summary>
    /// Name-based tip: both the target and the highlighted object are found by name whenever they
    /// are requested.
    /// </summary>
    public TipObject(string text, string targetObject, string highlightingObject,
        float tipSleep = 0.0f, bool isClickableFlag = true, SmileEnum smile = SmileEnum.defaultValue)
    {
        helpText = text;
        this.targetObject = targetObject;
        this.highlightingObject = highlightingObject;
        this.isClickableFlag = isClickableFlag;
        this.tipSleep = tipSleep;
        this.smile = smile;
    }

    public SmileEnum getSmileValue()
    {
        return smile;
    }

    public bool isClickable()
    {
        return isClickableFlag;
    }
	
    public float getTipAwaiting()
    {
        return tipSleep;
    }

    public void setTipAwaiting(float time)
    {
        tipSleep = time;
    }

    public string getText()
    {
        return helpText;
    }

    public GameObject getTargetObject()
    {
        // A name, whether set by the constructor or by setTargetObject, overrides the stored
        // reference.
        if (targetObject != null)
        {
            return GameObject.Find(targetObject);
        }
        return targetGameObject;
        
    }

    public GameObject getHighlightingObject()
    {
        if (highlightingObject != null)
        {
            return GameObject.Find(highlightingObject);
        }
        return highlitedGameObject;
    }

	public void setText(string helpText)
	{
		this.helpText = helpText;
	}

    public void setTargetObject(string targetObject)
	{
		this.targetObject = targetObject;
	}

    public void setHighlightingObject(string highlightingObject)
	{
		this.highlightingObject = highlightingObject;
	}

    /// <summary>
    /// The referenced target's button is pressed even when the tip is not clickable; the flag only
    /// guards pressing the target found by name.
    /// </summary>
    public void click()
    {
        if (targetGameObject != null)
        {
            targetGameObject.GetComponent<Button>().onClick.Invoke();
        }

        if (!isClickableFlag)
        {
            return;
        }

        if (targetObject != null)
        {
            GameObject.Find(targetObject).GetComponent<Button>().onClick.Invoke();
        }
    }
}
