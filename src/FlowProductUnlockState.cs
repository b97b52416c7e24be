#region using; ignore warning about unused ones, since there are tagged sections of code that auto-generate
//--- 'using's --- DO NOT MANUALLY EDIT THIS SECTION ---
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RensaVel.CoreUnitySystems;
using RensaVel.CoreUnitySystems.FSM;
using RensaVel.Localization;
//--- 'end using's --- END ---
#endregion

public class FlowProductUnlockState : MonoBehaviour
{
	#region Fields; Only public fields here for editor access. Must keep it at public visibility

	public GameObject UnlockMenuRootRef;
	public UITextRect DescriptionRef;
	public Transform StarburstRef;
	
	public Signal DismissSignal;
	public Signal CatalogSignal;
	
	#endregion
	
	#region Private members
	State m_State;
	
	int m_CurrentProduct = 0;
	float m_AnimSpeed = 1.0f;
	bool m_PlaySounds;
	public State CatalogState;
	#endregion
	
	#region Unity Callback Methods

	void Awake()
	{
		m_State = gameObject.GetComponent<State>();
		m_State.EventDispatcher.AddListener<StateUpdateEvent>(OnStateUpdate, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateEnterEvent>(OnStateEnter, EventDispatcher.Priority.DEFAULT);
		m_State.EventDispatcher.AddListener<StateExitEvent>(OnStateExit, EventDispatcher.Priority.DEFAULT);
		UnlockMenuRootRef.SetActive(false);
	}
	
	bool OnStateUpdate(StateUpdateEvent evnt)
	{	
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			_okPressed();
		}
		return false;
	}
	
	bool OnStateEnter(StateEnterEvent evnt)
	{
		InputManager im = GameObject.FindObjectOfType(typeof(InputManager)) as InputManager;
		im.SingleInputMode = true;
		GameLogicManager.Instance.SetGamePaused(true);
		
		m_CurrentProduct = 0;
		
		UnlockMenuRootRef.SetActive(true);
		
		if(evnt.mArgs.StartState == CatalogState)
		{
			m_PlaySounds = false;
			m_AnimSpeed = 10.0f;
		}
		else
		{
			m_PlaySounds = true;
			m_AnimSpeed = 1.0f;
		}
		
		_recordProducts();
		_presentProduct();	
	
		return false;
	}
	
	bool OnStateExit(StateExitEvent evnt)
	{
		StopAllCoroutines();
		UnlockMenuRootRef.SetActive(false);
		ProductView.Instance.Hide();
		return false;
	}
	
	public void OnButtonPress(UIButton b)
	{
		GameButton go = b.GetComponent<GameButton>();
		if(go.ButtonType == GameButton.ButtonFunction.ProductUnlock_OK)
		{
			_okPressed();
		}
		else if(go.ButtonType == GameButton.ButtonFunction.Catalog)
		{
			CatalogSignal.ActivateSignal();
		}
	}
	
	void _presentProduct()
	{
		StartCoroutine("Present");
	}
	
	void _okPressed()
	{
		StartCoroutine("Dismiss");
	}
	
	void _recordProducts()
	{
		for(int i = 0; i < GameLogicManager.Instance.ProductUnlockList.Count ;++i)
		{
			GameLogicManager.Instance.RecordShowedProductUnlock(GameLogicManager.Instance.ProductUnlockList[i]);
		}	
	
	}
	
	System.Collections.IEnumerator Present()
	{
		ProductView.Instance.Show(GameLogicManager.Instance.ProductUnlockList[m_CurrentProduct]);
		DescriptionRef.SetText(string.Format(LocUtil.Localize("{PRODUCT_UNLOCK_DESC}"), ProductView.Instance.LocalizedProductName));
		
		yield return null;
		
		Animator anim = UnlockMenuRootRef.GetComponent<Animator>();
		anim.StopPlayback();
		anim.speed = m_AnimSpeed;
		anim.Play("Present", 0, 0.0f);
		
		if(m_PlaySounds)
			Fabric.EventManager.Instance.PostEvent("UI/UnlockProduct");
		float timer = 1.0f;
		
		while(true)
		{
			ProductView.Instance.Product.transform.Rotate(Vector3.up, -90.0f * Time.deltaTime, Space.World);
			StarburstRef.Rotate(Vector3.forward, 45.0f * Time.deltaTime, Space.World);
			
			timer -= Time.deltaTime;
			if(timer <= 0 && GameLogicManager.Instance.ProductUnlockList.Count > 1)
			{
				timer = 1.0f;
				m_CurrentProduct++;
				if(m_CurrentProduct >= GameLogicManager.Instance.ProductUnlockList.Count)
				{
					m_CurrentProduct = 0;
					m_PlaySounds = false;
				}
				if(m_PlaySounds)
					Fabric.EventManager.Instance.PostEvent("UI/UnlockProduct");
				ProductView.Instance.Show(GameLogicManager.Instance.ProductUnlockList[m_CurrentProduct]);
				DescriptionRef.SetText(string.Format(LocUtil.Localize("{PRODUCT_UNLOCK_DESC}"), ProductView.Instance.LocalizedProductName));
			}
			
			yield return null;	
		}	
	}
	
	System.Collections.IEnumerator Dismiss()
	{
		this.StopCoroutine("Present");
		
		yield return null;
		Animator anim = UnlockMenuRootRef.GetComponent<Animator>();
		anim.StopPlayback();
		anim.Play("Dismiss", 0, 0.0f);
		
		yield return new WaitForSeconds(0.33f);
		DismissSignal.ActivateSignal();
	}
	#endregion
	
#region editortagged
//--- Editor tags defined code: "BEGIN MonoBehaviourMethods", "BEGIN Methods" --- DO NOT EDIT OR REMOVE THIS COMMENT
//--- The sections below are maintained by RensaVel.CoreUnitySystems.Editor code. ---
//--- EDITING OR REMOVING THIS COMMENT MIGHT OVERWRITE YOUR CODE               ---

	#endregion
}
