using System.Collections.Generic;
using Level2;
using UnityEngine;

// Level 2 pizza: toppings are added (or taken off again) with their buttons; Done bakes it, Close gives up.
public class PizzaPopup : BasePopUp
{
    // hidden food layer of the pizza, copied once per topping (DisplaySpriteFrames frame = topping)
    public DisplaySpriteFrames food;
    public GameObject doneButton;

    // the toppings' layers, in the order added
    private readonly List<DisplaySpriteFrames> m_layers = new List<DisplaySpriteFrames>();
    private bool m_done;

    protected override void OnStart()
    {
        base.OnStart();
        food.gameObject.SetActive(false);
        doneButton.SetActive(false);
    }

    // topping button (inspector, the topping's frame index as argument)
    public void OnToppingClick(int frameIndex)
    {
        if (!enabled)
            return;
        int i = m_layers.FindIndex(l => l.displayIndex == frameIndex);
        if (i >= 0)
        {
            Destroy(m_layers[i].gameObject);
            m_layers.RemoveAt(i);
        }
        else
        {
            DisplaySpriteFrames layer = Instantiate(food);
            layer.transform.SetParent(food.transform.parent);
            layer.transform.localPosition = food.transform.localPosition;
            layer.transform.localScale = food.transform.localScale;
            layer.displayIndex = frameIndex;
            layer.gameObject.SetActive(true);
            m_layers.Add(layer);
            LevelPageManager.Instance.gameViewController.PlaySmallParticle(layer.transform.position);
            LevelPageManager.Instance.PlayRandomSound();
        }
        doneButton.SetActive(m_layers.Count > 0);
    }

    // Done button: at least one topping
    public void OnClickDone()
    {
        if (!enabled || m_layers.Count == 0)
            return;
        m_done = true;
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (m_done)
            LevelPageManager.Instance.gameViewController.OnPizzaDone(m_layers.ConvertAll(l => l.displayIndex));
        else
            LevelPageManager.Instance.gameViewController.OnPizzaClose();
    }
}
