// Stand-in for the Jalvavel Agent core: only the configuration phases and members that
// Jalvavel.Agent.Local calls. It records what a store package configures, so that a caller
// playing the Agent can read it back. No other Agent behaviour is here.
using System;
using System.Collections.Generic;

namespace Jalvavel.Agent.Configuration
{
    /// <summary>
    /// First configuration phase, in which the store is chosen.
    /// </summary>
    public interface IAgentCommenceConfigurationPhase
    {
    }

    /// <summary>
    /// Phase that follows the choice of the local store.
    /// </summary>
    public interface IAgentHardwareBoundStorageConfigurationPhase
    {
    }

    /// <summary>
    /// Phase in which external (removable, distributor) storage is configured.
    /// </summary>
    public interface IAgentExternalStorageConfigurationPhase
    {
        /// <summary>
        /// Disables all external storage and moves on to the embedded licences phase.
        /// </summary>
        IAgentEmbeddedLicensesConfigurationPhase DisableExternalStorage();
    }

    /// <summary>
    /// Phase in which embedded licences are configured.
    /// </summary>
    public interface IAgentEmbeddedLicensesConfigurationPhase
    {
    }

    /// <summary>
    /// The stand-in's configuration: every phase, recording the core parameters and the store type id.
    /// </summary>
    public class AgentConfiguration : IAgentCommenceConfigurationPhase, IAgentHardwareBoundStorageConfigurationPhase,
        IAgentExternalStorageConfigurationPhase, IAgentEmbeddedLicensesConfigurationPhase
    {
        /// <summary>
        /// Core parameters by name, as a store package handed them on.
        /// </summary>
        public IDictionary<string, object> CoreParameters { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Type id of the configured store.
        /// </summary>
        public Guid StoreTypeId { get; internal set; }

        /// <inheritdoc />
        public IAgentEmbeddedLicensesConfigurationPhase DisableExternalStorage()
        {
            return this;
        }
    }
}

namespace Jalvavel.Agent.Configuration.Internal
{
    /// <summary>
    /// Members through which a store package hands its settings to the Agent core.
    /// </summary>
    public static class AgentCommenceConfigurationPhaseExtensions
    {
        /// <summary>
        /// Records a core parameter under its name.
        /// </summary>
        public static IAgentCommenceConfigurationPhase WithCoreParameter(this IAgentCommenceConfigurationPhase that, string name, object value)
        {
            ((AgentConfiguration)that).CoreParameters[name] = value;
            return that;
        }

        /// <summary>
        /// Records the type id of the configured store.
        /// </summary>
        public static IAgentCommenceConfigurationPhase WithStoreTypeId(this IAgentCommenceConfigurationPhase that, Guid storeTypeId)
        {
            ((AgentConfiguration)that).StoreTypeId = storeTypeId;
            return that;
        }

        /// <summary>
        /// Moves on to the hardware bound storage phase.
        /// </summary>
        public static IAgentHardwareBoundStorageConfigurationPhase NextPhase(this IAgentCommenceConfigurationPhase that)
        {
            return (AgentConfiguration)that;
        }
    }
}
