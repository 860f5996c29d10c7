/*
 * Keeps, per badgeable kind, a comma-joined list of item codes in KeychainPrefs under "bdg" plus
 * the enum name. Items are appended as they are unlocked, and the counts and membership checks
 * split that string. Resetting deletes the key, so the count returns to zero.
 */
using UnityEngine;
using P31;
using System.Collections.Generic;

public static class BadgeUtility
{
	public enum BadgeableItem 
	{
		StoreItems,
		Achievement,
		CollectionItem,
	}
	
	private static string badgePrefix = "bdg";
	
	/// <summary>
	/// Returns the number of unviewed badgeable items
	/// </summary>
	public static int GetNewItemCount(BadgeableItem badgeable)
	{
		if(KeychainPrefs.HasKey(badgePrefix + badgeable.ToString()))
		{
			string list = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			string[] achArray = list.Split(',');
			
			// Each comma-separated entry counts once, so a code added twice counts twice.
			return achArray.Length;
		}
		
		return 0;
	}

	/// <summary>
	/// Appends the code without checking whether it is already listed, and keeps the order it was
	/// added in.
	/// </summary>
	public static void AddNewAchievement(BadgeableItem badgeable, string specificCode)
	{
		List<string> modifiedAchList = new List<string>();
		
		if(KeychainPrefs.HasKey(badgePrefix + badgeable.ToString()))
		{
			string list = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			string[] achArray = list.Split(',');
			
			modifiedAchList = new List<string>(achArray);
		}
		
		modifiedAchList.Add(specificCode);
		
		KeychainPrefs.SetString(badgePrefix + badgeable.ToString(), string.Join(",",modifiedAchList.ToArray()));
	}
	
	public static bool IsNewAchievement(BadgeableItem badgeable, string specificItemCode)
	{
		if(KeychainPrefs.HasKey(badgePrefix + badgeable.ToString()))
		{
			string list = KeychainPrefs.GetString(badgePrefix + badgeable.ToString());
			string[] achArray = list.Split(',');
			
			List<string> modifiedAchList = new List<string>(achArray);
			
			// Matches whole entries after the split, so a code that is only part of another code
			// does not match.
			return modifiedAchList.Contains(specificItemCode);
		}
		
		return false;
	}
	
	/// <summary>
	/// Static method to reset the notification count by deleting the badge key
	/// </summary>
	public static void ResetNewAchievementCount(BadgeableItem badgeable)
	{
		KeychainPrefs.DeleteKey(badgePrefix + badgeable.ToString());
		// Saved at once so the reset survives even if the app is closed before the next save.
		KeychainPrefs.Save();
	}
}
