/*
 * Sets an animator trigger showing whether any lootboxes are available, in Start and on every
 * later enable. bRunOnce makes OnEnable skip the first enable, so Start alone sets the initial
 * trigger.
 */
using UnityEngine;

public class GoToLootboxScreenButton : MonoBehaviour
{
	Animator anim;
	bool bRunOnce;

	private void Awake()
	{
		anim = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		if (bRunOnce)
		{
			if (LootboxCount.instance.iCurrentLootboxCount > 0)
			{
				anim.SetTrigger("trigLootboxAvailable");
			}
			else
			{
				anim.SetTrigger("trigNoLootboxAvailable");
			}
		}
	}

	private void Start()
	{
		if (LootboxCount.instance.iCurrentLootboxCount > 0)
		{
			anim.SetTrigger("trigLootboxAvailable");
		}
		else
		{
			anim.SetTrigger("trigNoLootboxAvailable");
		}

		bRunOnce = true;
	}
}
