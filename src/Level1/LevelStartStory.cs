/*
 * Tells the level 1 opening story on the lv1_1 armature. The armature is shown at full scale,
 * every row is spoken from the left, each dialogue step plays the front row on it, and when the
 * story ends it is shrunk to zero scale.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Level1
{
    public class LevelStartStory : LevelStoryBase
    {
        public Bone2D.Armature lv1_1;

        public override void StartStory()
        {
            base.StartStory();
            ShowArmature();
        }

        protected override void ReadData()
        {
            base.ReadData();
            // Making one direction per row keeps _direction as long as _datas, so PlayStory finds
            // a direction for each row it plays.
            _direction = _datas.Select(d => DD.LEFT).ToList();
        }

        private void ShowArmature()
        {
            lv1_1.gameObject.SetActive(true);
            lv1_1.transform.localScale = Vector3.one;
            StartCoroutine(StartDialogue());
        }

        // one step per story row
        protected override IEnumerator StartDialogue()
        {
            yield return new WaitForFixedUpdate();
            if (_datas.Count > 0)
            {
                PlayStory(lv1_1);
            }
        }

        protected override void OnStoryFinish()
        {
            base.OnStoryFinish();
            lv1_1.transform.localScale = Vector3.zero;
        }
    }
}
