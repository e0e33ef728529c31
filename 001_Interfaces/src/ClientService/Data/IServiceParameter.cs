/*
 * Read-only service parameter with a string or nullable decimal value, an image flag, and nested
 * InnerParameters for complex ones.
 */
using System.Collections.Generic;

namespace Interfaces.ClientService.Data
{
    public interface IServiceParameter
    {
        int ParameterId { get; }

        int Type { get; }

        string Name { get; }

        string StringValue { get; }

        bool IsImage { get; }

        decimal? NumberValue { get; }

        bool IsComplex { get; }

        List<IServiceParameter> InnerParameters { get; }
    }
}
