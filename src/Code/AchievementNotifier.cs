/*
 * Queues short on-screen notices for codex, story and quest progress and for weapon or technique
 * mastery, then shows them one at a time. Public Notify methods localize a message, choose an icon
 * name and append an entry through AddNotification. Update takes the front entry when idle and not
 * paused, fills the icon sprite and label, and starts a coroutine that plays the sign animation on
 * unscaled time. While that animation plays, Update keeps the parent transform pinned to the
 * camera's viewport edge. Pause and Resume only gate the start of the next notice, not one already
 * showing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LWCombatAchievementNotifier : MonoBehaviour 
{
	
	
	/// <summary>
	/// First in, first out: index 0 is shown next. It is created in Start, so Notify calls must
	/// come after Start has run.
	/// </summary>
	List<Notification> queue;	
	
	bool paused;					//check this when showing achievement notify
	
	public GameObject notifierRoot; // root which will be enabled if theres notifys to show
	public GameObject sign; //root of our sign
	public UniTextBox label;
	public Camera targetCamera;
	
	
	/// <summary>
	/// True from the moment a notice starts until the sign animation stops playing; no new entry is
	/// taken while it is set.
	/// </summary>
	bool notifying;

	void Start () 
	{
		queue = new List<Notification>();		
		notifying = false;
		paused = false;
	}
	
	public void Pause()
	{
		paused = true;
	}
	
	public void Resume()
	{
		paused = false;
	}
	
	/// <summary>
	/// Linear scan, used to keep at most one queued entry of the codex, story and quest types.
	/// </summary>
	bool HasNotificationOfType(NotificationType type)
	{
		foreach(Notification notify in queue)
		{
			if (notify.type == type)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Matches are collected first because removing from a List inside its own foreach throws
	/// InvalidOperationException.
	/// </summary>
	void RemoveNotificationsOfType(NotificationType type)
	{
		List<Notification> listToRemove = new List<Notification> ();
		
		foreach(Notification notify in queue)
		{
			if (notify.type == type)
			{
				listToRemove.Add(notify);
			}
		}
		
		foreach(Notification notify in listToRemove)
		{
			queue.Remove(notify);
		}
	}
	
	void AddNotification(NotificationType type, string iconName, string messageText)
	{		
		Notification newNotify = new Notification();
		newNotify.type = type;
		newNotify.iconName = iconName;		
		newNotify.message = messageText;
		
		queue.Add( newNotify);
		// Re-enables this object so that Update runs again if the object was switched off.
		gameObject.SetActive (true);
	}
	
	public void NotifyNewCodexEntryUnlocked()
	{	
		// Deduplicates: a second unlock while one is already queued adds nothing and does not set
		// the journal warning again.
		if (!HasNotificationOfType(NotificationType.NewCodexEntry))
		{
			string newCodexEntryMessage = GUILocalization.Instance.Localize("NOTIFICATION_NEW_CODEX_ENTRY", "You have gained new knowlegde!");
			AddNotification(NotificationType.NewCodexEntry, "journal_achievment", newCodexEntryMessage);
			BookGuiManager.Instance.SetActiveWarning(BookGuiManager.BookGuiWarning.Journal);
		}		
	}
	
	public void NotifyNewStoryItem()
	{
		// A pending codex notice is dropped because the story notice replaces it.
		RemoveNotificationsOfType(NotificationType.NewCodexEntry);
		
		if (!HasNotificationOfType(NotificationType.NewStoryItem))
		{
			string message = GUILocalization.Instance.Localize("NOTIFICATION_NEW_STORY_ITEM", "You are one step closer to your goal");
			AddNotification(NotificationType.NewStoryItem, "journal_achievment", message);
			BookGuiManager.Instance.SetActiveWarning(BookGuiManager.BookGuiWarning.Journal);
		}
	}
	
	public void NotifyNewQuestObjective()
	{
		RemoveNotificationsOfType(NotificationType.NewQuestObjective);
		
		if (!HasNotificationOfType(NotificationType.NewQuestObjective))
		{
			string message = GUILocalization.Instance.Localize("NOTIFICATION_NEW_QUEST_OBJECTIVE", "You have a new goal to pursue");
			AddNotification(NotificationType.NewQuestObjective, "journal_achievment", message);
			BookGuiManager.Instance.SetActiveWarning(BookGuiManager.BookGuiWarning.Journal);
		}
	}	
		
	/// <summary>
	/// Notifies the weapon mastery.
	/// </summary>
	/// <param name='weaponTag'>
	/// Weapon tag.
	/// </param>
	public void NotifyWeaponMastery(ItemTag weaponTag)
	{
		string icon = string.Empty;		
		// Tags other than Sword, Axe and Mace leave the icon name empty.
		switch(weaponTag)
		{
		case ItemTag.Sword:
			icon = "exp_weap_buff_sword";
			break;

		case ItemTag.Axe:
			icon = "exp_weap_buff_axe";
			break;

		case ItemTag.Mace:
			icon = "exp_weap_buff_mace";
			break;
		}
		
		string message = GUILocalization.Instance.Localize("NOTIFICATION_WEAPON_MASTERY", "You have mastered a weapon!");
		// Mastery notices are not deduplicated, so every call queues one entry.
		AddNotification(NotificationType.ThechniqueUnlocked, icon, message);
	}
	
	/// <summary>
	/// Notifies the technique mastery.
	/// </summary>
	/// <param name='weaponTag'>
	/// Weapon tag.
	/// </param>
	/// <param name='techniqueIndex'>
	/// Technique index.
	/// </param>
	public void NotifyTechniqueMastery(ItemTag weaponTag, int techniqueIndex)
	{
		string icon = string.Empty;		
		switch(weaponTag)
		{
		case ItemTag.Sword:
			// techniqueIndex is zero-based with a fixed "0" before the digit; for example, index 2
			// gives "sword_icon03_pressed".
			icon = string.Format("sword_icon0{0}_pressed", techniqueIndex +1);
			break;
			
		case ItemTag.Axe:
			icon = string.Format("axe_icon0{0}_pressed", techniqueIndex +1);
			break;
		
		case ItemTag.Mace:			
			icon = string.Format("mace_icon0{0}_pressed", techniqueIndex +1);
			break;
			
		case ItemTag.SwordOfTheSun:
			icon = string.Format("sw_icon0{0}_pressed", techniqueIndex +1);
			break;
		
		}
		
		string message = GUILocalization.Instance.Localize("NOTIFICATION_TECHNIQUE_MASTERY", "You have mastered a technique!");
		AddNotification(NotificationType.ThechniqueUnlocked, icon, message);
	}
	
	void Update()
	{
		if(notifying)
		{
			if(notifierRoot == null)
			{
				notifying = false;
				sign = null;
				return;
			}
			
			if (targetCamera != null)
			{
				// Moves a point far along +x and clamps it into the [0,1] viewport range.
				// Converting it back replaces only x, so the parent sits at that edge of the view
				// while its y and z stay unchanged.
				Transform target = transform.parent;
				Vector3 targetTranslation = target.position;
				targetTranslation.x = 10000.0f;
				
				Vector3 pointInViewport = targetCamera.WorldToViewportPoint(targetTranslation);
				
				pointInViewport.x = Mathf.Clamp01(pointInViewport.x);
				pointInViewport.y = Mathf.Clamp01(pointInViewport.y);
				
				Vector3 finalTranslation = targetCamera.ViewportToWorldPoint(pointInViewport);
				
				targetTranslation.x = finalTranslation.x;			
				target.position = targetTranslation;
			}
			
			// The coroutine calls Stop when it finishes, so isPlaying turning false marks the end
			// of the notice.
			if(sign.animation.isPlaying == false)
			{
				notifying = false;
			}
		}
		else if( queue.Count > 0 && !paused)
		{
			if(notifierRoot != null)
			{
				notifierRoot.SetActive(true);
			}
			
			//get top notify info 
			string icon = queue[0].iconName;
			string text = queue[0].message;
			
			//remove from queue
			queue.RemoveAt(0);
			
			//set the sign gui
			UISprite sprite = notifierRoot.transform.FindChild("Icon").GetComponent<UISprite>();
			sprite.spriteName = icon;
			sprite.MakePixelPerfect();
			sprite.MarkAsChanged();
			label.text = text;
			label.FormatText(null, false);
			
			//then animate
			StartCoroutine( AnimateAchievement(sign.animation, "AchievementNotifier"));
			
			//state that we are notifying!
			notifying = true;
		}
		else if(notifierRoot != null)
		{
			//no notifications, turn notifier off
			notifierRoot.SetActive(false);
		}
	}
	
	IEnumerator AnimateAchievement(Animation animationComponent, string animationName)
	{
		animationComponent.Play(animationName);
		// A speed of 0 stops the clip from advancing by itself; the loop sets normalizedTime from
		// unscaled delta time instead, so the notice still plays when game time is scaled. For
		// example, with a 2 s clip, 0.5 s of unscaled time gives a normalizedTime of 0.25.
		animationComponent[animationName].speed = 0.0f;
		
		float totalTime = animationComponent[animationName].clip.length;
		float timer = 0.0f;
		
		AudioManager.instance.PlaySound("sfx_quest_in");
		
		while (timer < totalTime)
		{
			timer += TimeManager.Instance.GetUnscaledDeltaTime();
			animationComponent[animationName].normalizedTime = timer / totalTime;
			animationComponent.Sample();
			
			yield return null;
		}
		
		// Samples the end pose explicitly before Stop, which lets Update see that the animation
		// has finished.
		animationComponent[animationName].normalizedTime = 1.0f;
		animationComponent.Sample();
		animationComponent.Stop();
	}
	
	enum NotificationType
	{
		NewAchievement,
		NewCodexEntry,
		NewStoryItem,
		NewQuestObjective,
		ThechniqueUnlocked,
		NewArtworks,
		NewModel,
		NewEnvironment,
		NewGalleryContent,
	}
	
	enum TechniqueType
	{
		Sword = 0,
		Axe,
		Mace,
	}
	
	/// <summary>
	/// Holds one queued notice: its category for deduplication, the sprite name and the localized
	/// text.
	/// </summary>
	class Notification
	{
		public NotificationType type;
		public string iconName;
		public string message;
	}
}
