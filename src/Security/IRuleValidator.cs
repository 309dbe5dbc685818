namespace GALBERIX.Monitoring.Utility.Security
{
    /// <summary>
    /// Describe the validation rule.
    /// </summary>
    /// <typeparam name="T">Type of validated object.</typeparam>
    public interface IRuleValidator<T>
    {
        /// <summary>
        /// Evaluate the object by the validation rule.
        /// </summary>
        /// <param name="privilege">The object need validate.</param>
        void Evaluate(T privilege);
    }
}
