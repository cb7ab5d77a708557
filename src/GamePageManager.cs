/*
 * Page base on BasePageManager. Start subscribes to the unlock messages, calls Init, then runs the
 * preload. When the preload ends, OnLoadingRemoved runs at once if no Loading exists; otherwise it
 * waits for LoadingRemoved. Either way it runs once. The most recently enabled page is held
 * statically, and the class also offers a scene lock overlay and spaced-out praise voices.
 */
using System;
using UnityEngine;

// Base of every page: Init, preload, then OnLoadingRemoved once the Loading overlay is gone
public class GamePageManager : BasePageManager
{
    public static GamePageManager gamePageInstance;

    public ParticleSystem levelfinishParticle;
    public ParticleSystem quanpingParticle;
    public ParticleSystem quanpingsmallParticle;
    // praise voices, one picked at random
    public string[] praiseSounds = { "Vo/good_choice" };

    /// <summary>
    /// Starts far in the past, so the first praise is never held back.
    /// </summary>
    private float m_lastPraiseTime = -100f;
    private bool m_loadingRemoved;

    private void OnEnable()
    {
        // Set on each enable, so the last page enabled wins; it is cleared on destroy only if it
        // still points here.
        gamePageInstance = this;
    }

    private void Start()
    {
        Messenger.AddListener("event_unlock_content", OnUnlockContents);
        Messenger.AddListener("event_unlock_level", OnUnlockLevels);

        Init();
        StartCoroutine(PreLoad());
    }

    protected virtual void Init()
    {
    }

    protected virtual void OnLoadingRemoved()
    {
    }

    protected override void PreLoadComplete()
    {
        base.PreLoadComplete();
        // started without a Loading: nothing to wait for
        if (Loading.current == null) LoadingRemoved();
    }

    // called by Loading once it has removed itself
    public void LoadingRemoved()
    {
        if (m_loadingRemoved) return;
        m_loadingRemoved = true;
        OnLoadingRemoved();
    }

    protected virtual void OnUnlockContents()
    {
    }

    protected virtual void OnUnlockLevels()
    {
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener("event_unlock_content", OnUnlockContents);
        Messenger.RemoveListener("event_unlock_level", OnUnlockLevels);
        if (gamePageInstance == this) gamePageInstance = null;
    }

    protected void ShowSceneLock(string unlockId, Action onUnlocked)
    {
        // Already unlocked: the callback runs at once and no overlay is made.
        if (UnlockManager.instance.GetMapSceneUnlockStatus(unlockId))
        {
            if (onUnlocked != null) onUnlocked();
            return;
        }

        var prefab = Resources.Load<Transform>("ScenLocked");
        if (prefab == null)
        {
            Debug.LogError("ScenLocked prefab missing");
            return;
        }
        var sceneLock = Instantiate(prefab);
        var canvas = GameObject.Find("Canvas");
        if (canvas != null) sceneLock.SetParent(canvas.transform, false);
        sceneLock.localScale = Vector3.one;
        sceneLock.localPosition = Vector3.zero;
        // The prefab is expected to carry ScenLockedController, which receives the callback as
        // removed.
        var controller = sceneLock.GetComponent<ScenLockedController>();
        controller.unlockId = unlockId;
        controller.removed = onUnlocked;
    }

    // praise voice, at most once every 4 s
    public void PlayRandomSound()
    {
        // Calls at 10 s and 12 s play only the first voice; a call at 14 s plays again, since 4 s
        // is not under the limit.
        if (Time.time - m_lastPraiseTime < 4f) return;
        PlayRandomSoundImmediately();
    }

    public void PlayRandomSoundImmediately()
    {
        m_lastPraiseTime = Time.time;
        // The integer Random.Range excludes its upper bound, so every entry can be picked.
        AudioManager.Instance.PlaySoundEffect(praiseSounds[UnityEngine.Random.Range(0, praiseSounds.Length)]);
    }
}
