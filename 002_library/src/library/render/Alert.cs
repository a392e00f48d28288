/*
 * Shows a native Android alert with a title, message and two button labels by constructing a Java
 * dialog object through Unity's AndroidJavaObject. Show and hide notifications reach listeners
 * through library.sys.EventHandler native callbacks, under the keys "alert_show" and "alert_hide".
 */
using System;
using library.sys;


namespace library.render
{
	public class Alert
	{
		protected string title;
		protected string description;
		protected string positive;
		protected string negative;
		
		
		public Alert(string title, string description, string positive, string negative)
		{
			this.title = title;
			this.description = description;
			this.positive = positive;
			this.negative = negative;
		}
		
		public void addShowListener(library.sys.IEventListener listener)
		{
			library.sys.EventHandler.getInstance().registerNativeCallback("alert_show", listener);
		}
		
		public void addHideListener(library.sys.IEventListener listener)
		{
			library.sys.EventHandler.getInstance().registerNativeCallback("alert_hide", listener);
		}
		
		public void show()
		{
			// Any failure while creating or showing the dialog is logged at debug level and
			// swallowed, so show never throws to its caller.
			try
			{
				UnityEngine.AndroidJavaObject activity = library.sys.NativeInterfaceHandler.getAndroidActivity();
				
				UnityEngine.AndroidJavaObject alertDialog = new UnityEngine.AndroidJavaObject("com.zenrilio.android.ui.SimpleAlert",activity, title,description, positive, negative);
				
				
				alertDialog.Call("show");
			}
			catch(Exception e)
			{
				library.util.Logger.debug("Expeption:" + e);
			}
			
		}
	
	}

}
