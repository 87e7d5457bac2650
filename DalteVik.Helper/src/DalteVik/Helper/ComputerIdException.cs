/*
 * Exception that carries a computer ID string, readable through ComputerId; the ID defaults to
 * empty, and the class sets no message of its own.
 */
using System;

namespace DalteVik.Helper
{
    public class ComputerIdException : Exception
    {
        private string _computerId = "";

        private ComputerIdException()
        { }
        public ComputerIdException(string computerId)
        {
            _computerId = computerId;
        }

        public string ComputerId
        {
            get { return _computerId; }
        }
    }
}
