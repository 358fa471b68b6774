/*
 * Init only sets a flag once; passing force re-runs it.
 */
using UnityEngine;


public class UIThemeDescriptor : MonoBehaviour
{
	bool isInitialized;

	public void Init( bool force = false ) {		
		if ( isInitialized && !force ) return;
			
		isInitialized = true;
	}
}
