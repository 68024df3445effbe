/*
 * Puts the upper-cased name into the ID card label's format placeholder, then runs the base intro.
 */
using GameCommon;
using System.Collections;
using UnityEngine;

public class SCCoreDataIntroController : CoreDataIntroController
{
	public TextWrapper IDCardLabel;

	override public IEnumerator DoIntro()
	{
		IDCardLabel.text = I18n.FormatString(IDCardLabel.text, "Galvofen".ToUpper());
		yield return base.DoIntro();
	}
}
