using System;
using System.ServiceModel;
using Logger = Torritix.Services.SupportAssist.Logger;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Web Service Channel with interface T
    /// </summary>
    public class WebServiceChannel<T> : IWebServiceChannel<T>, IDisposable
    {
        #region Private members

        private static readonly Logger.ILogger Logger = Torritix.Services.SupportAssist.Logger.LogManager.GetLogger(typeof(WebServiceChannel<T>), String.Empty);

        private readonly ChannelFactory<T> _channelFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes an instance of web service channel
        /// </summary>
        /// <exception cref="ArgumentNullException">Invoked, if parameter is null</exception>
        public WebServiceChannel(ChannelFactory<T> channelFactory)
        {
            if (channelFactory == null)
                throw new ArgumentNullException("channelFactory");

            _channelFactory = channelFactory;
        }

        #endregion

        #region IWebServiceChannel<T> Members

        /// <summary>
        /// Invoke the lambda expression using the channel
        /// </summary>
        /// <typeparam name="TR">Type of output expected from lambda expression</typeparam>
        /// <param name="func">Lambda expression to be invoked</param>
        /// <returns>Return object of TR type</returns>
        public TR Invoke<TR>(Func<T, TR> func)
        {
            try
            {
                // A new proxy is created and disposed for every call, so the factory is shared
                // while channels are short-lived.
                using (IDisposable proxy = _channelFactory.CreateChannel() as IDisposable)
                {
                    // The cast assumes every generated proxy implements both T and IDisposable;
                    // the using statement alone skips disposal when the cast yields null.
                    return func((T)proxy);
                }
            }
            catch (ProtocolException ex)
            {
                //Known issue: Throws 417 Expectation failed issue in case concurrent finish operation.
				var webException = ex.InnerException as System.Net.WebException;
                if (webException != null)
                {
                    throw webException;
                }
                else
                {
                    throw;
                }
            }
            catch (FaultException ex)
            {
                // Throwing the caught variable resets the stack trace to this method.
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Invokes the action delegate which is the method represented using LAMBDA expression
        /// </summary>
        /// <param name="action">method represented using LAMBDA expression</param>
        /// <returns>TR</returns>
        public void Invoke(Action<T> action)
        {
            try
            {
                using (IDisposable proxy = _channelFactory.CreateChannel() as IDisposable)
                {
                    action((T)proxy);
                }
            }
            catch (ProtocolException ex)
            {
                //Known issue: Throws 417 Expectation failed issue in case concurrent finish operation.
				var webException = ex.InnerException as System.Net.WebException;
                if (webException != null)
                {
                    throw webException;
                }
                else
                {
                    throw;
                }
            }
            catch (FaultException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the shared factory only when it is open; faulted or created factories are left as
        /// they are. Errors are logged, not rethrown.
        /// </summary>
        public void Dispose()
        {
            if (_channelFactory == null)
            {
                return; //no resources to be disposed
            }
            try
            {
                var commObject = _channelFactory as ICommunicationObject;
                if (commObject != null && commObject.State == CommunicationState.Opened)
                {
                    commObject.Close();
                }
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Exception during Dispose at WebServiceChannel : {0}", ex.Message));
            }
        }

        #endregion

    }
}
