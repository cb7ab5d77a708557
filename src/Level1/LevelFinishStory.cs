/*
 * Plays the level's closing story on one armature. StartStory resets the armature's scale and z
 * and then starts the dialogue coroutine. Each StartDialogue run waits one fixed update, advances
 * index and plays the next story step; step 3 also queues three wing sounds. ReadData loads six
 * directions, as many as the dialogue steps, and ContinueDialogue moves on to the next step.
 */
using DG.Tweening;
using System.Linq;
using System.Collections;
using UnityEngine;

namespace Level1
{
    public class LevelFinishStory : LevelStoryBase
    {
        public Bone2D.Armature lv1_3;

        protected override void Start()
        {
            base.Start();
        }

        public override void StartStory()
        {
            base.StartStory();
            StartAnimation();
        }

        protected override void ReadData()
        {
            base.ReadData();
            var dd = new DD[] { DD.RIGHT, DD.LEFT, DD.RIGHT, DD.RIGHT, DD.LEFT, DD.LEFT };
            _direction = dd.ToList();
        }

        private void StartAnimation()
        {
            ShowArmature();
        }

        private void ShowArmature()
        {
            lv1_3.transform.localScale = Vector3.one;
            // Only z is reset to 0; x and y keep their scene values.
            lv1_3.transform.localPosition = new Vector3(lv1_3.transform.localPosition.x, lv1_3.transform.localPosition.y, 0);
            StartCoroutine(StartDialogue());
        }

        private int index = 0;
        protected override IEnumerator StartDialogue()
        {
            yield return new WaitForFixedUpdate();
            // index is raised before the switch, so the first call plays case 1. This class never
            // resets it, so calls after step 6 match no case and play nothing.
            index++;
            switch (index)
            {
                case 1:
                    {
                        PlayStory(lv1_3);
                        break;
                    }
                case 2:
                    {
                        PlayStory(lv1_3);
                        break;
                    }
                case 3:
                    {
                        // Three wing sounds with differing last arguments accompany the third
                        // step.
                        AudioManager.Instance.PlaySoundEffect("Sounds/LV1/wings",1,1);
                        AudioManager.Instance.PlaySoundEffect("Sounds/LV1/wings",1,1.7f);
                        AudioManager.Instance.PlaySoundEffect("Sounds/LV1/wings",1,2.2f);
                        PlayStory(lv1_3);
                        break;
                    }
                case 4:
                    {
                        PlayStory(lv1_3);
                        break;
                    }
                case 5:
                    {
                        PlayStory(lv1_3);
                        break;
                    }
                case 6:
                    {
                        PlayStory(lv1_3);
                        break;
                    }
            }
        }

        public void ContinueDialogue()
        {
            StartCoroutine(StartDialogue());
        }

        public override void Skip()
        {
            base.Skip();
        }

        public override void SkipAll()
        {
            base.SkipAll();
        }

        protected override void OnStoryFinish()
        {
            base.OnStoryFinish();
        }
    }
}
