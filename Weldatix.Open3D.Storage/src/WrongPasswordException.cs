/*
 * An exception whose message is always the fixed text "Wrong password!".
 */
using System;
using log4net;
using System.Security.Cryptography;

namespace Weldatix.Open3D.Storage {
    public class WrongPasswordException : Exception {
        public override string Message => "Wrong password!";
    }
}
