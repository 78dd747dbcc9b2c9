/*
 * Bridges the app to a native store through four linked functions. Awake stores the singleton and
 * registers both product ids, Buy and Restore start requests, and results come back through the
 * public methods that take one string. Success and OnRestore set the matching option flag, save
 * options and fire its callback, while mOnOperationComplete fires for every outcome. Prices arrive
 * through OnIAPInfo and are kept per product.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

public class InAppPurchaseIOS : MonoBehaviour
{
	/// <summary>
	/// "__Internal" resolves these functions from code linked into the app binary rather than from
	/// a separate library.
	/// </summary>
	[DllImport ("__Internal")]
	public static extern void _storeBuy( string productID );
	
	[DllImport ("__Internal")]
	public static extern void _storeClose();
	
	[DllImport ("__Internal")]
	public static extern void _storeRestore();
	
	[DllImport ("__Internal")]
	public static extern void _init( string[] productIdentifiers, int count );

	/// <summary>
	/// Filled by OnIAPInfo. GetIAPPrice returns "N/A" for ids that haven't been reported yet.
	/// </summary>
	private Dictionary< string, string > mPriceData = new Dictionary< string, string >();

	private string mLastProductId;

	public static InAppPurchaseIOS Instance { get; set; }
	
	public void Awake()
	{
		Instance = this;
		_init( new string[]{ "com.zalrizo.wakethecat.unlock", "com.zalrizo.wakethecat.instanthints" }, 2  );
	}
	
	public event Action mOnOperationComplete;

	public string GetIAPPrice( string _productId )
	{
		string price;
		if ( !mPriceData.TryGetValue( _productId, out price ) )
		{
			return "N/A";
		}
		return price;
	}

	public void Buy( string _productId )
	{
		Debug.Log( "Buy : " + _productId );
		// Only one purchase is pending at a time, and a Buy before it clears is ignored. The id is
		// cleared by Canceled, Failed, a Success for either known product, or OnDestroy.
		if ( !String.IsNullOrEmpty( mLastProductId ) )
		{
			return;
		}
		mLastProductId = _productId;
		_storeBuy( mLastProductId ) ;
	}

	public System.Action mOnLevelsOpened;
	public System.Action mOnTimerUnlocked;

	private bool mRestoreRequested;

	public void Restore()
	{
		Debug.Log( "Restore" );
		if ( mRestoreRequested )
		{
			return;
		}
		mRestoreRequested = true;
		_storeRestore();
	}
	
	public void OnRestore( string _ids )
	{
		Debug.Log( "OnRestore : " + _ids );
		mRestoreRequested = false;
		if( mOnOperationComplete != null )
		{
			mOnOperationComplete();
		}
		// Ids are separated by ';' and empty entries are skipped, so "a;b;" yields two ids.
		// Unknown ids are ignored.
		string[] skus = _ids.Split( new[]{ ';' } );
		foreach( string sku in skus )
		{
			if( string.IsNullOrEmpty( sku ) )
			{
				continue;
			}
			if( sku == "com.zalrizo.wakethecat.instanthints" )
			{
				OptionsManager.Instance.mTimerUnlocked = true;
				OptionsManager.Instance.SaveOptions();
				if( mOnTimerUnlocked != null )
				{
					mOnTimerUnlocked();
				}
			}
			else if( sku == "com.zalrizo.wakethecat.unlock" )
			{
				OptionsManager.Instance.mLevelsOpened = true;
				OptionsManager.Instance.SaveOptions();
				if( mOnLevelsOpened != null )
				{
					mOnLevelsOpened();
				}
			}
		}
	}

	public void OnRestoreFailed( string _e )
	{
		Debug.Log( "OnRestoreFailed : " + _e );
		mRestoreRequested = false;
		if( mOnOperationComplete != null )
		{
			mOnOperationComplete();
		}
	}
	
	public void OnDestroy()
	{
		Debug.Log( "Store Close" );
		mLastProductId = string.Empty;
		_storeClose();
	}

	public void Canceled( string _e )
	{
		Debug.Log( "IAP Canceled : " + _e );
		if( mOnOperationComplete != null )
		{
			mOnOperationComplete();
		}
		mLastProductId = string.Empty;
	}
	
	public void Success( string _e )
	{
		Debug.Log( "IAP Success : " + _e );
		if( mOnOperationComplete != null )
		{
			mOnOperationComplete();
		}

		// Checked before either flag is set below, so the first purchase of either product logs
		// this event.
		if( !OptionsManager.Instance.mTimerUnlocked
		    && !OptionsManager.Instance.mLevelsOpened )
		{
			FlurryAgent.Instance.logEvent( "uniquePayingUser" );
		}
		Dictionary< string, string > _params = new Dictionary<string, string>();
		_params.Add( "IAP", _e );
		FlurryAgent.Instance.logEvent( "Purchase Made", _params );
		
		// Only the pending product id decides what unlocks; the string in _e is only logged.
		if( mLastProductId == "com.zalrizo.wakethecat.instanthints" )
		{
			OptionsManager.Instance.mTimerUnlocked = true;
			OptionsManager.Instance.SaveOptions();
			mLastProductId = string.Empty;
			if( mOnTimerUnlocked != null )
			{
				mOnTimerUnlocked();
			}
		}
		
		if( mLastProductId == "com.zalrizo.wakethecat.unlock" )
		{
			OptionsManager.Instance.mLevelsOpened = true;
			OptionsManager.Instance.SaveOptions();
			mLastProductId = string.Empty;
			if( mOnLevelsOpened != null )
			{
				mOnLevelsOpened();
			}
		}
	}

	public void Failed( string _e )
	{
		Debug.Log( "IAP Failed : " + _e );
		if( mOnOperationComplete != null )
		{
			mOnOperationComplete();
		}
		mLastProductId = string.Empty;
		Dictionary< string, string > _params = new Dictionary<string, string>();
		_params.Add( "IAP", _e );
		FlurryAgent.Instance.logEvent( "IAP Failed", _params );
	}

	public void OnIAPInfo( string _data )
	{
		Debug.Log( "OnIAPInfo : " + _data );
		// Expects exactly "productId;price". Any other number of parts is rejected, including a
		// price that contains ';'.
		string[] _split = _data.Split( new[]{ ';' } );
		if( _split.Length != 2 )
		{
			Debug.LogError( "Bad IAP Info" );
			return;
		}
		mPriceData[_split[0]] = _split[1];
	}

}
