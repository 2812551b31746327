/*
 * Bundles a Watbus function byte, sub-function byte and an untyped Delegate handler into one
 * mutable record; the parameterless constructor leaves them zero and null.
 */
using System;

namespace Talvevan.EZZone.Watbus.Connection
{
    internal class ResponseData
    {
        public byte WatbusFunction;
        public byte WatbusSubFunction;
        public Delegate ResponseHandler;

        public ResponseData()
        {

        }

        public ResponseData(byte function, byte subFunction, Delegate handler)
        {
            WatbusFunction = function;
            WatbusSubFunction = subFunction;
            ResponseHandler = handler;
        }
    }
}
