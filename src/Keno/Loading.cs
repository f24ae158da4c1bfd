/*
 * Cycles a "Loading" label through zero to three dots every 0.2 s while the object is active. The
 * padding keeps every string ten characters long.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Keno
{
	public class Loading : MonoBehaviour
	{
		public Text dot;

		void Start()
		{
			StartCoroutine(DotAnimation());
		}

		IEnumerator DotAnimation()
		{
			while(true)
			{
				dot.text = "Loading   ";
				yield return new WaitForSeconds(0.2f);
				dot.text = "Loading.  ";
				yield return new WaitForSeconds(0.2f);
				dot.text = "Loading.. ";
				yield return new WaitForSeconds(0.2f);
				dot.text = "Loading...";
				yield return new WaitForSeconds(0.2f);
			}
		}	
	}
}
