/*
 * Writes values to SaveGameManager through one-argument public methods. The numeric setters first
 * need a key from SetTarget, and each one consumes that key.
 */
using UnityEngine;

public class SetSaveData : MonoBehaviour
{
	private string _targetKey;

	public void SetDataBoolTrue(string s)
	{
		SaveGameManager.SetBool(s, true);
	}
	
	public void SetDataBoolFalse(string s)
	{
		SaveGameManager.SetBool(s, false);
	}

	public void SetTarget(string key)
	{
		_targetKey = key;
	}
	
	public void SetInt(int value)
	{
		// Without a key set by SetTarget, or once a write has consumed it, the call does nothing.
		if (_targetKey != null)
		{
			SaveGameManager.SetInt(_targetKey, value);
			_targetKey = null;
		}
	}

	public void SetIntRelative(int value)
	{
		if (_targetKey != null)
		{
			// Reads the stored value and adds the argument; for example, a stored 3 with value -1
			// becomes 2.
			SaveGameManager.SetInt(_targetKey, SaveGameManager.GetInt(_targetKey) + value);
			_targetKey = null;
		}
	}

	public void SetFloat(float value)
	{
		if (_targetKey != null)
		{
			SaveGameManager.SetFloat(_targetKey, value);
			_targetKey = null;
		}
	}
	
	public void SetFloatRelative(float value)
	{
		if (_targetKey != null)
		{
			SaveGameManager.SetFloat(_targetKey, SaveGameManager.GetFloat(_targetKey) + value);
			_targetKey = null;
		}
	}

	public void Save()
	{
		SaveGameManager.instance.Save(false);
	}
}
