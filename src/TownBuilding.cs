/*
 * Shows one town building's art for its level. Level 0 hides the object; any other level picks a
 * sprite and passes the level to every assigned animator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TownBuilding : MonoBehaviour
{
	[System.Serializable]
	public class AnimSet
	{
		public List<Sprite> frames;
	}

	public List<Sprite> levelSprites;
	public List<Animator> spriteAnimator;

	public TownMenu.TownBuildingType _type;

	public int _level = 0;

	public void Awake()
	{
		SetLevel(0);
	}

	public void SetLevel(int level) {
		_level = level;
		if (level == 0) {
			gameObject.SetActive (false);
			return;
		}
		gameObject.SetActive (true);
		int spriteIndex = level - 1;
		// Level 1 uses sprite 0. With 3 sprites, level 5 clamps to sprite 2.
		spriteIndex = Mathf.Clamp (spriteIndex, 0, levelSprites.Count-1);

		Image buildSprite = gameObject.GetComponent<Image>();
		buildSprite.sprite = levelSprites[spriteIndex];

		for (int i=0; i < spriteAnimator.Count; i++) {
			if (spriteAnimator[i] != null) {
				spriteAnimator [i].SetInteger ("level", _level);
			}
		}
	}
}
