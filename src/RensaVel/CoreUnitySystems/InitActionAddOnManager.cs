/*
 * When configuration enables AddOnManager, configures its singleton and queues init actions for
 * the listed add-ons on this InitManager; OnComplete runs either way.
 */
using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{
	/// <summary>
	/// Init Action for AddOnManager
	/// </summary>
	public class InitActionAddOnManager : InitAction
	{

		/// <summary>
		/// Perform this Init Action.
		/// </summary>
		public override IEnumerator Perform() 
		{
			System.Type systemType = typeof(AddOnManager);
			if (Configurator.IsSystemEnabled(systemType)) 
			{
				IDictionary<string, object> description = Configurator.GetDictionaryForSystem(systemType);

				AddOnManager.Instance.Configure(description);

				// Must follow Configure, which builds the add-on list read here.
				AddOnManager.Instance.AddInitActions(InitManager);
			}

			OnComplete();
			
			yield return null;
		}
	}
}
