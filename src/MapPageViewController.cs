/*
 * Runs a level-select map. On wake, every level marker is hidden at zero scale, the unlocked
 * markers get their sprite and collider enabled, and the container zooms from 1.3 down to 1. Init
 * then marks the saved current level. If shared page data names a newly unlocked map, Init greys
 * that marker out so ShowAnim can pop all markers in one by one and reveal it with a particle and
 * a sound. Clicking a marker either loads the current level at once, or walks the sign marker by
 * marker to the chosen one and then loads. m_CurrentLv, m_NextLv and the m_PathNodes queue carry
 * state between these steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class MapPageViewController : MonoBehaviour
{
    public Transform container;
    public Transform animsContainer;
    public SpriteRenderer bg;
    public Material animMat;
    public Transform roadLvs;
    public Transform sign;

    public Sprite mapStatusGray;
    public Sprite mapStatusUnlocked;
    public Sprite mapStatusCurrent;
    public Sprite mapStatusClick;

    /// <summary>
    /// Set only by Init when shared data holds "UnlockedMap"; it tells ShowAnim which reveal to
    /// play.
    /// </summary>
    private bool m_HaveUnlockMap;
    private int m_CurrentUnlockMap;
    private int m_CurrentLv;
    private int m_NextLv;

    /// <summary>
    /// Waypoints that Move consumes from the front, one per leg.
    /// </summary>
    private List<Transform> m_PathNodes = new List<Transform>();
    
    void Awake()
    {
        m_CurrentLv = UnlockManager.currentLv;
        // Levels are 1-based and children are 0-based, so level n is child n-1; each marker's
        // child 1 is the spot the sign stands on.
        sign.position = roadLvs.GetChild(m_CurrentLv - 1).GetChild(1).position;
        sign.localScale = Vector3.zero;
        for (int i = 0; i < roadLvs.childCount; i++)
        {
            Transform lv = roadLvs.GetChild(i);
            // Markers stay invisible until ShowAnim scales each one up.
            lv.localScale = Vector3.zero;
        }
        // The first `number` children count as unlocked; for example, 3 enables the markers for
        // levels 1 to 3.
        int number = UnlockManager.instance.GetUnlockMapLevel ();
        for(int i = 0; i < number; ++i) {
            Transform lv = roadLvs.GetChild(i);
            lv.GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
            lv.GetComponent<Collider2D>().enabled = true;
        }

        container.localScale = Vector3.one * 1.3f;
        container.DOScale(1, 2);
    }

    public void Init()
    {
        // Must run before ShowAnim, which reads the flag and marker index set here.
        roadLvs.GetChild(UnlockManager.currentLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusCurrent;

        if (BasePageManager.sharedData.ContainsKey("UnlockedMap"))
        {
            m_CurrentUnlockMap = (int)BasePageManager.sharedData["UnlockedMap"];
            // The key is removed so the unlock reveal plays only once per handoff.
            BasePageManager.sharedData.Remove("UnlockedMap");
            m_HaveUnlockMap = true;
            Transform lv = roadLvs.GetChild(m_CurrentUnlockMap - 1);
            lv.GetComponent<SpriteRenderer>().sprite = mapStatusGray;
            lv.GetComponent<Collider2D>().enabled = false;
        }
    }

    public IEnumerator ShowAnim()
    {
        yield return new WaitForSeconds(0.7f);

        // Markers start 0.1 s apart, and each grows over 0.5 s.
        for (int i = 0; i < roadLvs.childCount; i++)
        {
            Transform lv = roadLvs.GetChild(i);
            lv.DOScale(1, 0.5f).SetEase(Ease.OutBack);
            AudioManager.Instance.PlaySoundEffect("UI/button_common", 1, 0);
            yield return new WaitForSeconds(0.1f);
        }
    
        if (m_HaveUnlockMap) {
            Transform lv = roadLvs.GetChild(m_CurrentUnlockMap - 1);
            lv.GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
            lv.GetComponent<Collider2D>().enabled = true;
            MapPageManager.Instance.togetherParticle.transform.position = lv.GetChild(0).position;
            MapPageManager.Instance.togetherParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny", 1, 0);
        }

        AudioManager.Instance.PlaySoundEffect("UI/show", 1, 0);
        sign.DOScale(1, 0.4f).SetEase(Ease.OutBack);
    }

    void OnClick(SpriteLayerInputManager.TouchEvent evt)
    {
        BlockLayer.Show("BlockLayer2");
        AudioManager.Instance.PlaySoundEffect("UI/level_button", 1, 0);

        // The object's name is parsed from its second character on; for example, one letter
        // followed by 4 gives level 4.
        m_NextLv = int.Parse(evt.pointerOnObject.name.Substring(1));
        MapPageManager.Instance.togetherParticle.transform.position = evt.pointerOnObject.transform.GetChild(0).position;
        MapPageManager.Instance.togetherParticle.Play();
        Sequence clickTween = DG.Tweening.DOTween.Sequence();
        Vector3 scale = Vector3.one;
        float factor = 0.13f;
        float time = 0.5f;
        // Squash and stretch: the marker goes to 1.13 by 0.87, then 0.87 by 1.13, each over 0.125
        // s, then back to 1 over about 0.167 s.
        clickTween.Append(evt.pointerOnObject.transform.DOScale(new Vector3(scale.x + factor, scale.y - factor, 1), time/4));
        clickTween.Append(evt.pointerOnObject.transform.DOScale(new Vector3(scale.x - factor, scale.y + factor, 1), time/4));
        clickTween.Append(evt.pointerOnObject.transform.DOScale(new Vector3(scale.x, scale.y, 1), time/3));
        clickTween.Play ();

        if (m_NextLv == m_CurrentLv)
        {
            roadLvs.GetChild(m_NextLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusClick;
            LoadNextLv();
        }
        else
        {
            int minLv = Mathf.Min(m_CurrentLv, m_NextLv);
            int maxLv = Mathf.Max(m_CurrentLv, m_NextLv);
            m_PathNodes.Clear();
            // Collects the node of every level from min to max inclusive; for example, current 2
            // and next 5 give levels 2, 3, 4 and 5. The first node is where the sign already
            // stands, so that leg takes no time.
            for(int n=minLv-1;n<maxLv;n++){
                var child = roadLvs.GetChild(n).GetChild(1);
                m_PathNodes.Add(child);
            }
            // Reversed so that going back from 5 to 2 visits 5, 4, 3 and 2 in order.
            if(m_NextLv < m_CurrentLv){
                m_PathNodes.Reverse();
            }
            
            roadLvs.GetChild(m_CurrentLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
            StartCoroutine(Move());
        }
    }

    /// <summary>
    /// Pops one waypoint per call, tweens the sign there, then starts a new coroutine for the rest;
    /// once the queue is empty it commits the level and loads it.
    /// </summary>
    IEnumerator Move(){
        if(m_PathNodes.Count > 0){
            var node = m_PathNodes[0];
            m_PathNodes.RemoveAt(0);
            // Stops any tween still running on the sign before the next move starts.
            sign.DOKill();
            float distance = Vector2.Distance(node.position, sign.position);
            // The duration is half the distance, so a 4-unit leg takes 2 s and the sign moves at a
            // steady 2 units per second.
            yield return sign.DOMove(node.position, distance * 0.5f).SetEase(Ease.Linear).WaitForCompletion();
            StartCoroutine(Move());
        }else{
            m_CurrentLv = m_NextLv;
            roadLvs.GetChild(m_NextLv - 1).GetComponent<SpriteRenderer>().sprite = mapStatusClick;
            LoadNextLv();
        }
    }

    void LoadNextLv()
    {
        // Any value outside 2 to 6 falls back to Level1.
        string levelName = "Level1";
        if (m_NextLv == 2)
        {
            levelName = "Level2";
        }
        else if (m_NextLv == 3)
        {
            levelName = "Level3";
        }
        else if (m_NextLv == 4)
        {
            levelName = "Level4";
        }
        else if (m_NextLv == 5)
        {
            levelName = "Level5";
        }
        else if (m_NextLv == 6)
        {
            levelName = "Level6";
        }

        // The chosen level is stored and saved before loading begins.
        UnlockManager.currentLv = m_NextLv;
        UnlockManager.instance.SaveCurrentlv();

        container.DOScale(1.3f, 3f);
        Loading loading = Loading.Create(levelName, 1);
        // An ad is shown as loading starts, unless ads were removed by purchase.
        loading.OnLoadStart += (Loading obj) =>
        {
            if (!PluginManager.Instance.IsAdRemovedByIAP)
            {
                PluginManager.Instance.adsPlugin.ShowAd(2722);
            }
        };

    }
    
    void OnEnable ()
    {
        // Paired with the removal in OnDisable, so a disabled map ignores the event.
        Messenger.AddListener("event_unlock_level", OnUnlockAllLevel);
    }
    
    void OnDisable ()
    {
        Messenger.RemoveListener("event_unlock_level", OnUnlockAllLevel);

    }

    /// <summary>
    /// Repeats the unlock refresh from Awake; the current-level and greyed markers are not touched
    /// beyond that.
    /// </summary>
    void OnUnlockAllLevel(){
        int number = UnlockManager.instance.GetUnlockMapLevel ();
        for(int i = 0; i < number; ++i) {
            Transform lv = roadLvs.GetChild(i);
            lv.GetComponent<SpriteRenderer>().sprite = mapStatusUnlocked;
            lv.GetComponent<Collider2D>().enabled = true;
        }
    }
}
