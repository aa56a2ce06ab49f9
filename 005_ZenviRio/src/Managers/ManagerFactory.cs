/*
 * Maps a ManagerType to a new storage back-end that is not yet initialized, so the caller must
 * still call one of its Init overloads. Any kind without a case raises NotImplementedException.
 */
using ZenviRio.Managers.Impl;
using System;

namespace ZenviRio.Managers
{
    internal class ManagerFactory
    {
        public static IManager CreateManager(ManagerType type, String appName)
        {
            switch (type)
            {
                case ManagerType.MANAGER_TYPE_XML:
                    return new XmlManager();
                case ManagerType.MANAGER_TYPE_REGISTRY:
                    return new RegistryManager();
                case ManagerType.MANAGER_TYPE_INI:
                    return new IniManager();
                default:
                    throw new NotImplementedException("Not implemented yet. - Please select another storage mechanism.");
            }
        }
    }
}
