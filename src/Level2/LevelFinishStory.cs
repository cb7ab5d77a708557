/*
 * Tells the level 2 closing story on the lv2_3 armature, which is shown at full scale with every
 * row spoken from the left; the armature stays visible after the story ends.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Level2
{
    // told after the "eat1" animation of the main armature
    public class LevelFinishStory : LevelStoryBase
    {
        public Bone2D.Armature lv2_3;

        public override void StartStory()
        {
            base.StartStory();
            ShowArmature();
        }

        protected override void ReadData()
        {
            base.ReadData();
            _direction = _datas.Select(d => DD.LEFT).ToList();
        }

        private void ShowArmature()
        {
            lv2_3.gameObject.SetActive(true);
            lv2_3.transform.localScale = Vector3.one;
            StartCoroutine(StartDialogue());
        }

        // one step per story row
        protected override IEnumerator StartDialogue()
        {
            yield return new WaitForFixedUpdate();
            // Skip starts this again after each row, so each call plays only the front row, and it
            // plays nothing once no rows are left.
            if (_datas.Count > 0)
            {
                PlayStory(lv2_3);
            }
        }
    }
}
