using System.Collections.Generic;
using Level2;
using UnityEngine;

// Level 2 pizza: toppings are added (or taken off again) with their buttons; Done bakes it, Close gives up.
public class PizzaPopup : BasePopUp
{
    // hidden food layer of the pizza, copied once per topping (DisplaySpriteFrames frame = topping)
    public DisplaySpriteFrames food;
    public GameObject doneButton;

    private readonly List<int> m_toppings = new List<int>();
    private readonly List<GameObject> m_layers = new List<GameObject>();
    private bool m_done;

    protected override void OnStart()
    {
        base.OnStart();
        food.gameObject.SetActive(false);
        if (doneButton != null)
            doneButton.SetActive(false);
    }

    // topping button (inspector, the topping's frame index as argument)
    public void OnToppingClick(int frameIndex)
    {
        if (!enabled)
            return;
        int i = m_toppings.IndexOf(frameIndex);
        if (i >= 0)
        {
            Destroy(m_layers[i]);
            m_layers.RemoveAt(i);
            m_toppings.RemoveAt(i);
        }
        else
        {
            GameObject layer = Instantiate(food.gameObject);
            layer.transform.SetParent(food.transform.parent);
            layer.transform.localPosition = food.transform.localPosition;
            layer.transform.localScale = food.transform.localScale;
            layer.GetComponent<DisplaySpriteFrames>().displayIndex = frameIndex;
            layer.SetActive(true);
            m_layers.Add(layer);
            m_toppings.Add(frameIndex);
            LevelPageManager.Instance.gameViewController.PlaySmallParticle(layer.transform.position);
            LevelPageManager.Instance.PlayRandomSound();
        }
        if (doneButton != null)
            doneButton.SetActive(m_toppings.Count > 0);
    }

    // Done button: at least one topping
    public void OnClickDone()
    {
        if (!enabled || m_toppings.Count == 0)
            return;
        m_done = true;
        Close();
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (m_done)
            LevelPageManager.Instance.gameViewController.OnPizzaDone(new List<int>(m_toppings));
        else
            LevelPageManager.Instance.gameViewController.OnPizzaClose();
    }
}
