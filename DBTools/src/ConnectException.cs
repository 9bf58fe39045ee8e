/*
 * Declares an ApplicationException subclass whose only constructor takes a message string.
 */
using System;

namespace DBTools {
public class ConnectException : ApplicationException {
      /// <summary>
      /// aGrund is passed to the base constructor and becomes the exception's Message.
      /// </summary>
      public ConnectException(string aGrund) : base(aGrund) {}
}

}
