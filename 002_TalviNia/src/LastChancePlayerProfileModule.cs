/*
 * Profile panel module whose one working method writes a given text into its INFORMATION_LABEL
 * element; the challenge screen fills its other elements by name.
 */
using UnityEngine;
using System.Security.Cryptography;
using JsonFx.Json;
using Utilities;
using TalviNia;

public class LastChancePlayerProfileModule : ModuleContext
{
	public LastChancePlayerProfileModule() : base() { }//Do not remove

	public void SetInfromation(string information)
	{
		NGUIHelperFunctions.SetLabelText(GetElement<UILabel>("INFORMATION_LABEL"), information);
	}

	public void DisplayBoostBar(bool display)
	{
	}

	public void DisplayFacebookPhoto(bool display)
	{
	}
}
