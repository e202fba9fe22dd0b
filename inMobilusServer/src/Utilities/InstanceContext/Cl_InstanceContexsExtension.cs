using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace inMobilusServer.Utilities.InstanceContext
{
   /// <summary> 
   /// Adds a service behavior extension that allows for specifying instance context 
   /// mode policies via configuration 
   /// </summary> 
   public class InstanceContextExtensionElement : BehaviorExtensionElement
   {
      const object _nullObject = null;

      public override Type BehaviorType
      {
         get { return typeof(InstanceContextServiceBehavior); }
      }

      protected override object CreateBehavior()
      {
         // This runs once when the host builds its behaviors, with the configured attribute value.
         return new InstanceContextServiceBehavior(this.ContextMode);
      }

      [ConfigurationProperty("vrcInstanceContextMode")]
      public string ContextMode
      {
         // An absent attribute gives an empty or null value, and the behavior then keeps its
         // Single default.
         get { return (string)this["vrcInstanceContextMode"]; }
         set { this["vrcInstanceContextMode"] = value; }
      }
   }

   /// <summary> 
   /// Provides a service behavior which can be configured to dynamically set the 
   /// instance context mode  
   /// </summary> 
   /// <remarks> 
   /// Allowing the InstanceContextMode to be assigned through configuration allows  
   /// for the implementation of that behavior to be varied without having to 
   /// recompile the service .  
   /// </remarks> 
   public class InstanceContextServiceBehavior : IServiceBehavior
   {
      /// <summary>
      /// Single is the default, which makes every request share one service object unless
      /// configuration says otherwise.
      /// </summary>
      InstanceContextMode _instanceContextMode = InstanceContextMode.Single;
      /// <summary> 
      /// Creates an instance of the class with the specified context mode 
      /// </summary> 
      /// <param name="vrpInstanceContextMode">Desired context mode</param> 
      public InstanceContextServiceBehavior(string vrpInstanceContextMode)
      {
         // Parsing ignores case. An unrecognised name makes host startup fail with
         // ArgumentException.
         if (!String.IsNullOrWhiteSpace(vrpInstanceContextMode))
         {
            InstanceContextMode inst;
            if (Enum.TryParse<InstanceContextMode>(vrpInstanceContextMode, true, out inst))
            {
               _instanceContextMode = inst;
            }
            else
            {
               throw new ArgumentException("'" + vrpInstanceContextMode + "' Could not be parsed as a valid InstanceContextMode; allowed values are 'PerSession', 'PerCall', 'Single'", "contextMode");
            }
         }

      }

      /// <summary> 
      /// Hook that assigns the dynamic context value 
      /// </summary>        
      public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
      {
         // The mode is overwritten on the ServiceBehaviorAttribute that the host added to the
         // description. Find returns null if that attribute is absent.
         serviceDescription.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = this._instanceContextMode;
      }

      public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
      {
         //do nothing 
      }

      public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
      {
         //do nothing 
      }
   }
}
