using UnityEngine;
using System.Collections;
using RensaVel.Localization;

/// <summary>
/// The first-round tutorial. GameLogicManager.ShowTutorial begins it and keeps the spawner off;
/// the tutorial lets a single product onto the belt, tells the player to grab it and then to scan
/// it, and after that first scan stores HasShownTutorial and lets the spawner go on. While the
/// game is paused GameLogicManager hides TutorialRootRef, and nothing is let on then. A round
/// that ends first (ResetGame hides this object) leaves the key unset, so the next round shows
/// the tutorial again.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public Transform TutorialRootRef;
	public UITextRect InstructionTextRef;
	
	public void BeginTutorial()
	{
		gameObject.SetActive( true );
		TutorialRootRef.gameObject.SetActive( true );
		
		StopCoroutine( "TutorialSequence" );
		StartCoroutine( "TutorialSequence" );
	}
	
	IEnumerator TutorialSequence()
	{
		int scannedAtStart = ProfileManager.Instance.ProductsScanned;
		_setText( string.Empty );
		
		// ShowTutorial turns the spawner off right after this begins, so wait a frame first.
		yield return null;
		
		// Let one product on.
		while( ProductSpawner.Instance.SpawnedItems.Count == 0 )
		{
			ProductSpawner.Instance.enabled = TutorialRootRef.gameObject.activeSelf;
			yield return null;
		}
		ProductSpawner.Instance.enabled = false;
		
		_setText( LocUtil.Localize( "{TUTORIAL_GRAB}" ) );
		
		UIProductSpinner spinner = GameLogicManager.Instance.SpinnerRef;
		while( spinner.SpinProduct == null && ProfileManager.Instance.ProductsScanned == scannedAtStart )
		{
			yield return null;
		}
		
		// Produce has no barcode; its code is typed on the keypad instead.
		if( spinner.SpinProduct != null && spinner.SpinProduct.ProductCategory == Product.Category.Produce )
		{
			_setText( LocUtil.Localize( "{TUTORIAL_CODE}" ) );
		}
		else
		{
			_setText( LocUtil.Localize( "{TUTORIAL_SPIN}" ) );
		}
		
		while( ProfileManager.Instance.ProductsScanned == scannedAtStart )
		{
			yield return null;
		}
		
		PlayerPrefs.SetInt( GameLogicManager.PREF_HAS_SHOWN_TUTORIAL, 1 );
		
		// The root is hidden only while paused; SetGamePaused(false) turns the spawner on then.
		bool playing = TutorialRootRef.gameObject.activeSelf;
		TutorialRootRef.gameObject.SetActive( false );
		
		if( playing && !GameLogicManager.Instance.IsFailing )
		{
			ProductSpawner.Instance.enabled = true;
		}
		
		gameObject.SetActive( false );
	}
	
	void _setText( string text )
	{
		if( InstructionTextRef != null )
		{
			InstructionTextRef.SetText( text );
		}
	}
}
