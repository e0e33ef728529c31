using System;

namespace Interfaces
{
    /// <summary>
    /// Parameters of the services from the service dictionary. Without a service id the current
    /// service is meant; targetName picks the element the parameter belongs to.
    /// </summary>
    public interface IServiceParametersProvider
    {
        T GetValue<T>(string property);

        T GetValue<T>(string property, T defaultValue);

        T GetValue<T>(int serviceID, string property);

        T GetValue<T>(string targetName, string property);

        T GetValue<T>(int serviceID, string targetName, string property);

        T GetValue<T>(string targetName, string propertyName, T defaultValue);

        T GetValue<T>(int serviceId, string targetName, string propertyName, T defaultValue);

        object GetValue(int serviceId, string targetName, string propertyName, object defaultValue, Type type);
    }
}
