/*
 * Facebook loader whose implementation is the iOS Facebook component from FBComponentFactory.
 */
using UnityEngine;
namespace Facebook
{
	public class IOSFacebookLoader : FB.CompiledFacebookLoader
	{
		public IOSFacebookLoader ()
		{
		}
		protected override IFacebook fb
		{
			get
			{
				return FBComponentFactory.GetComponent<IOSFacebook>();
			}
		}
	}
}
