using System;
using Level1;
using UnityEngine;

// Level 1 salad: tap each ingredient to drop it into the bowl, then Done hands the bowl to the picnic.
public class SaladPopup : BasePopUp
{
    // Bone2D armature, reparented into the scene by OnSaladDone
    public Transform bowl;
    // ingredient buttons and, at the same index, their pieces in the bowl (hidden until added)
    public GameObject[] ingredients;
    public GameObject[] bowlIngredients;
    public GameObject doneButton;

    private int m_added;

    protected override void OnStart()
    {
        base.OnStart();
        foreach (var piece in bowlIngredients)
            piece.SetActive(false);
        doneButton.SetActive(false);
    }

    // ingredient button (inspector, the button itself as argument)
    public void OnIngredientClick(GameObject go)
    {
        int i = Array.IndexOf(ingredients, go);
        if (!enabled || i < 0 || bowlIngredients[i].activeSelf)
            return;
        go.SetActive(false);
        bowlIngredients[i].SetActive(true);
        LevelPageManager.Instance.gameViewController.PlaySmallParticle(bowlIngredients[i].transform.position);
        m_added++;
        if (m_added < bowlIngredients.Length)
        {
            LevelPageManager.Instance.PlayRandomSound();
            return;
        }
        LevelPageManager.Instance.PlayRandomSoundImmediately();
        doneButton.SetActive(true);
    }

    // Done button: every ingredient is in
    public void OnClickDone()
    {
        if (!enabled || m_added < bowlIngredients.Length)
            return;
        LevelPageManager.Instance.gameViewController.OnSaladDone(this);
        Close();
    }
}
