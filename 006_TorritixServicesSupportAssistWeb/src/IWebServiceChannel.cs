using System;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Interface definition for web service channel
    /// </summary>
    public interface IWebServiceChannel<T>
    {
        /// <summary>
        /// Invoke the lambda expression using the channel
        /// </summary>
        /// <typeparam name="TR">Type of output expected from lambda expression</typeparam>
        /// <param name="func">Lambda expression to be invoked</param>
        /// <returns>Return object of TR type</returns>
        TR Invoke<TR>(Func<T, TR> func);

        /// <summary>
        /// Invokes the action delegate which is the method represented using LAMBDA expression
        /// </summary>
        /// <param name="action">method represented using LAMBDA expression</param>
        /// <returns>TR</returns>
        void Invoke(Action<T> action);
    }
}
