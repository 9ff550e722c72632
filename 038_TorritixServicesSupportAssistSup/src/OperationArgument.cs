/*
 * Holds the parsed result of the command line: the operation, a single-instance flag and up to
 * four string values. Every property is set in the constructor and has a private setter, so an
 * instance does not change once it is built.
 */
namespace Torritix.Services.SupportAssist.SupportAssist
{

   /// <summary>
   /// Argument's 
   /// </summary>
   public class OperationArgument
   {
      /// <summary>
      /// Parameterised constructor
      /// </summary>
      /// <param name="operation"> Operation</param>
      /// <param name="allowSingleInstance"> Whether single instance is allowed</param>
      public OperationArgument(EOperation operation, bool allowSingleInstance, string firstArgument, string secondArgument = "", string thirdArgument = "", string fourthArgument ="")
      {
         // Values left out by the caller default to empty strings rather than null, so consumers
         // can test them with string.IsNullOrEmpty.
         OperationValue = operation;
         AllowSingleInstance = allowSingleInstance;
            FirstArgumentValue = firstArgument;
            SecondArgumentValue = secondArgument;
            ThirdArgumentValue = thirdArgument;
            FourthArgumentValue = fourthArgument;
        }

      /// <summary>
      /// Type of operation
      /// </summary>
      public EOperation OperationValue
      {
         get;
         private set;
      }

        /// <summary>
        /// Holds the verb itself as typed on the command line, for example "rundiags", while Second
        /// to Fourth hold the values that follow it.
        /// </summary>
        public string FirstArgumentValue
        {
            get;
            private set;
        }

        public string SecondArgumentValue
        {
            get;
            private set;
        }

        public string ThirdArgumentValue
        {
            get;
            private set;
        }

        public string FourthArgumentValue
        {
            get;
            private set;
        }

        /// <summary>
        /// Whether to allow single instance
        /// </summary>
      public bool AllowSingleInstance
      {
         get;
         private set;
      }
   }
}
