namespace GALBERIX.Monitoring.Utility.Security
{
    using System.Collections.Generic;

    /// <summary>
    /// Describe the data validation rules.
    /// </summary>
    /// <typeparam name="T">Type of filtrated object.</typeparam>
    public interface IDataValidator<T> : IRuleValidator<T>
    {
        /// <summary>
        /// Filter the source by the validation rule.
        /// </summary>
        /// <param name="source">Source list.</param>
        /// <returns>Filtrated list.</returns>
        IEnumerable<T> Filtrate(IEnumerable<T> source);
    }
}
