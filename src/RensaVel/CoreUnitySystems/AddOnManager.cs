using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RensaVel.CoreUnitySystems.Utility;

namespace RensaVel.CoreUnitySystems
{
    /// <summary>
    /// Singleton class for handling AddOn systems.
    /// Provides a ConfigurableAddOnDiscoverer to allow the Configurator to find
    /// Discover specified AddOns, at runtime.
    /// </summary>
    public class AddOnManager : IConfigurable
    {
        /// <summary>
        /// Default name for the file for the AddOn configuration
        /// </summary>
        private const string m_defaultAddOnConfigFile = "defaultAddOnConfig.txt";
        
        /// <summary>
        /// The singleton instance of the AddOnManager
        /// </summary>
        private static volatile AddOnManager m_instance = null;

        /// <summary>
        /// A lock object to the AddOnManager.
        /// </summary>
        private static object m_lock = new object();


        /// <summary>
        /// Dictionary of the loaded add-ons, which we keep to satisfy the
        /// GetAllAddOnsWithInterface function.
        /// </summary>
        private Dictionary<Type, object> m_loadedAddOns = null;

        /// <summary>
        /// The list of the add-ons the AddOnManager should load.
        /// </summary>
        private List<Type> m_addOnsToLoad = null;

        /// <summary>
        /// Gets the AddOnManager singleton instance.
        /// </summary>
        /// <value>The instance.</value>
        public static AddOnManager Instance
        {
            get
            {
                // Double-checked locking: this outer test skips the lock once the instance exists,
                // and volatile makes the published reference visible to other threads.
                if (m_instance == null)
                {
                    lock (m_lock)
                    {
                        // Repeated inside the lock so two threads that both saw null build only
                        // one instance.
                        if (m_instance == null)
                        {
                            m_instance = new AddOnManager();
                        }
                    }
                }
                return m_instance;
            }
        }

        /// <summary>
        /// A private constructor, to handle setting up the singleton.
        /// </summary>
        private AddOnManager() { }

        /// <summary>
        /// Interface implementation of the IConfigurable interface.  Will
        /// configure this AddOnManager instance to the specific configuration
        /// for this project.
        /// </summary>
        /// <param name="dictionary">Configuration information for this instance.</param>         
        public void Configure(IDictionary<string, object> dictionary)
        {
            //Create a member list of the IAddOns that we found in the configuration
            m_addOnsToLoad = new List<Type>();

            //Create our loaded add-ons dictionary
            m_loadedAddOns = new Dictionary<Type, object>();

            // Both collections were just replaced, so a second call forgets add-ons recorded
            // earlier. Expects {"values": {"addOns": [type names]}}; a missing key throws
            // KeyNotFoundException.
            ArrayList addOns = dictionary["values"].AsDic()["addOns"] as ArrayList;
            for (int i = 0; i < addOns.Count; ++i)
            {
                // Kept in config order, duplicates included; this order is the order
                // AddInitActions queues the setup actions.
                m_addOnsToLoad.Add(ReflectionHelper.GetTypeInAllAssemblies(addOns[i].ToString()));
            }
        }

        /// <summary>
        /// Reconfigures the AddOnManager to a new configuration.
        /// Do NOT use this function to set the initial configuration.
        /// </summary>
        /// <param name="dictionary">The new configuration.</param>    
        public void Reconfigure(IDictionary<string, object> dictionary)
        {
            //There really isn't any reason to reconfigure once we've configured... so just Configure over it.
            Configure(dictionary); 
        }

        /// <summary>
        /// Adds all the initialization routines for the AddOn's to the InitManager.
        /// </summary>
        /// <param name="initManager">The InitManager to load all the AddOn's into.</param>
        public void AddInitActions(InitManager initManager)
        {
            //Listen for when an init action completes so that we can stash it away.
            initManager.EventDispatcher.AddListener<InitActionCompleteEvent>(OnInitActionComplete, EventDispatcher.Priority.DEFAULT);

            //Add all of the Add-ons objects.
            //New Init actions MUST follow the naming convention of: InitAction + Name as described by the Add-on config file.
            string[] seperater = new string[] {"."};
            // The completion listener above is registered before any add-on action is queued, so
            // no completion is missed.
            for (int i = 0; i < m_addOnsToLoad.Count; ++i)
            {
                //Get the name of the init action
                string[] splitName = m_addOnsToLoad[i].FullName.Split(seperater, StringSplitOptions.None);

                //Make sure the split worked and then proceed.
                int lastIndex = splitName.Length - 1;
                // Swaps the last name segment for InitAction plus the type name, e.g.
                // Game.AddOns.Ads becomes Game.AddOns.InitActionAds, looked up in every loaded
                // assembly. The action needs a parameterless constructor and must derive from
                // AddOnInitAction, or a fatal log is written and that add-on is skipped.
                if (lastIndex >= 0)
                {
                    //Create the full name with the prepended "InitAction" name - eg: "InitActionMyAddOn"
                    splitName[lastIndex] = "InitAction" + m_addOnsToLoad[i].Name;
                    
                    //Get the full name with its prepended namespace
                    String fullName = String.Join(".", splitName);
                    
                    //Get the Type object that is the full name
                    Type t = ReflectionHelper.GetTypeInAllAssemblies(fullName);
                    
                    //Create an instance of the type...
                    AddOnInitAction instance = t != null ? Activator.CreateInstance(t) as AddOnInitAction : null;
                    
                    //Check if it cast and create an instance.
                    if (instance != null)
                    {
                        //Add the initialization action
                        initManager.AddInitAction(instance);
                    }
                    else
                    {
                        //Log an error with the naming scheme for an add-on.
                        Logger.LogFatal(this, string.Format("Cannot find the InitAction for {0}, should be named {1}",
                            m_addOnsToLoad[i].Name, "InitAction" + m_addOnsToLoad[i].Name), Logger.TagFlags.INIT);
                    }
                }
            }
        }

        /// <summary>
        /// The ConfigurableAddOnDiscoverer function for the AddOnManager, supplied to the Configurator
        /// for finding all of its configuration files.
        /// </summary>
        /// <param name="configurator">And instance of a configurator object, which won't be supplied automatically to the
        /// static function.</param>
        /// <returns>The configurable systems of this AddOnManager.</returns>
        public static List<Configurator.ConfigurableSystem> ConfigurableAddOnDiscoverer(Configurator configurator)
        {
            //Grab my configurable system from the game.
            List<Configurator.ConfigurableSystem> configSystems = configurator.DiscoverConfigurableSystem(m_defaultAddOnConfigFile);

            //Create a list to return;
            List<Configurator.ConfigurableSystem> containedConfigs = new List<Configurator.ConfigurableSystem>();

            
            // Null when the manager itself has no configuration; then a fatal log is written and
            // the list comes back empty.
            IDictionary<string, object> managerDescription = configurator.GetDictionaryForSystem(typeof(AddOnManager));
            if(managerDescription != null)
            {
                //Extract the list of AddOns from the config.
                ArrayList addOns = managerDescription["values"].AsDic()["addOns"] as ArrayList;

                // Names are resolved in every loaded assembly, as Configure resolves them.
                for (int i = 0; i < addOns.Count; ++i)
                {
                    //Get the type of the AddOn that was supplied.
                    Type addOnType = ReflectionHelper.GetTypeInAllAssemblies(addOns[i].ToString());
            
                    //Find the configuration associated with that add-on
                    Configurator.ConfigurableSystem addOnConfig = configSystems.Find(delegate(Configurator.ConfigurableSystem addOn)
                                                                                        { return addOn.SystemType == addOnType; });
                    //Add the configuration
                    if(addOnConfig != null)
                    {
                        // Only add-ons with a discovered configuration of the same SystemType are
                        // returned; others are left out without a log.
                        containedConfigs.Add(addOnConfig);
                    }
                }       
            }
            else
            {
                Logger.LogFatal(configurator, string.Format("Cannot find the {0} in the configurator!", typeof(AddOnManager).FullName), Logger.TagFlags.CORE | Logger.TagFlags.INIT);
            }
            // Empty when no add-on matched or the manager description was missing.
            return containedConfigs;
        }

        /// <summary>
        /// Gets all AddOns with an interface of interfaceType that is registered with the
        /// AddOnManager.   If not specified to be loaded in the config, this will often
        /// return AddOns that are initialized by default as well.   Use with caution.
        /// </summary>
        /// <param name="interfaceType">The interface type expected by the consumer.</param>
        /// <returns>List of objects that implement that interface.</returns>
        public List<Object> GetAllAddOnsWithInterface(Type interfaceType)
        {
            List<Object> addOns = new List<object>();

            // Needs Configure to have run, since the dictionary is created there. Results follow
            // dictionary enumeration order, not config order.
            foreach(KeyValuePair<Type, Object> addOn in m_loadedAddOns)
            {
                //See if the current add-on implements the specified interface type
                if(interfaceType.IsAssignableFrom(addOn.Key)) //Safest way to check if the add on implements an interface
                {
                    //Add the matching add-on to the return
                    addOns.Add(addOn.Value);
                }
            }

            return addOns;
        }

        /// <summary>
        /// Event handler for handling when a InitAction has completed its initialization.
        /// </summary>
        /// <param name="evt">The supplied event.</param>
        /// <returns>Always false, so the event continues to propagate.</returns>
        private bool OnInitActionComplete(InitActionCompleteEvent evt)
        {
            //Check if this is an AddOnInitAction
            AddOnInitAction addOnAction = evt.initAction as AddOnInitAction;
            // Actions that are not add-on actions pass through without being recorded.
            if(addOnAction != null) //Since we're a C# purist, we don't like IS
            {
                // Keyed by runtime type: a second add-on of the same type makes Add throw
                // ArgumentException.
                m_loadedAddOns.Add(addOnAction.InitializedObject.GetType(), addOnAction.InitializedObject);
            }

            //We really don't care about the event in the long run... it should continue to propagate.
            return false;
        }
    }
}
