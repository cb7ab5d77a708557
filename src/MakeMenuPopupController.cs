using Level2;
using UnityEngine;

// Level 2 menu: paint the menu (menuPaint), choose its pattern, add stickers, then Done copies it to the café.
public class MakeMenuPopupController : BasePopUp
{
    public RenderTexturePainter menuPaint;
    public SpriteRenderer pattern;
    public Sprite[] patterns;
    // holds "Stickers": the stickers added (SpriteRenderer, Collider2D, SpriteDrag)
    public Transform menuContainer;

    protected override void OnStart()
    {
        base.OnStart();
        if (!menuPaint.isInited)
            menuPaint.Init();
    }

    // pattern button (inspector, the pattern's index as argument)
    public void OnPatternSelect(int index)
    {
        if (!enabled)
            return;
        pattern.sprite = patterns[index];
        LevelPageManager.Instance.PlayRandomSound();
    }

    // sticker button (inspector, a hidden sticker template as argument): a copy lands on the menu, to be dragged
    public void OnStickerSelect(GameObject template)
    {
        if (!enabled)
            return;
        Transform sticker = Instantiate(template).transform;
        sticker.SetParent(menuContainer.Find("Stickers"));
        sticker.localPosition = Vector3.zero;
        sticker.localScale = template.transform.localScale;
        sticker.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
    }

    // Done button
    public void OnClickDone()
    {
        if (!enabled)
            return;
        LevelPageManager.Instance.gameViewController.RefreshMenuDisplay(this);
        Close();
    }
}
