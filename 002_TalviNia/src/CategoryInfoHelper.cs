/*
 * Serializable data holder for a category's name, text IDs and icon.
 */
using System;
using UnityEngine;

[Serializable]
public class CategoryInfoHelper
{
	public string CategoryName;

	public string CategoryLocID;

	public Texture CategoryIcon;

	public string CategoryDescriptionID;

	public CategoryInfoHelper()
	{
	}
}
