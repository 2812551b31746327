using System;
using System.Collections.Generic;
using ExtendedObjectPool;

namespace Talvevan.EZZone.Watbus.Connection
{
    /// <summary>
    /// requests and processes consumer data of function blocks
    /// </summary>
    internal class GetConsumerDataFunction : BaseFunction
    {
        internal GetConsumerDataFunction(IWatbusLink link, WatbusConnection connection)
            : base(link, connection)
        {
        }
        /// <summary>
        /// get consumer data from a given function block and the starting instance
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="zoneId"></param>
        /// <param name="functionBlock">the functionblock you wish to get consumer data for</param>
        /// <param name="startingInstance">the starting instance of the function block you wish to get consumer data for</param>
        /// <param name="response"></param>
        internal void AsyncGet(DeviceType deviceType, int zoneId, int functionBlock, int startingInstance, ConsumerDataResponse response)
        {
            // Only zoneId comes from the caller here; the other three values given to the shared
            // range checks are fixed at 1 for this request.
            PerformRangeChecks("GetConsumerData", zoneId, 1, 1, 1);

            // Function block and starting instance each travel as a single byte. Values outside 1
            // to 255 are refused before any callback is registered or packet sent.
            if (functionBlock < 1 || functionBlock > 255)
            {
                throw new System.ArgumentOutOfRangeException("functionBlock", string.Format("functionBlock value of {0} passed into GetConsumerData, valid range of 1 to 255", functionBlock));
            }
            if (startingInstance < 1 || startingInstance > 255)
            {
                throw new System.ArgumentOutOfRangeException("startingInstance", string.Format("startingInstance value of {0} passed into GetConsumerData, valid range of 1 to 255", startingInstance));
            }

            byte function = 1;
            byte WatbusFunctionCode = 23;
            byte WatbusSubFunction = 1;
            // Request layout, five bytes: function 1, function code 23, sub-function 1, function
            // block, starting instance.
            byte[] packet =
                {
                function,				//	Function number
				WatbusFunctionCode,	//	Watbus function code
				WatbusSubFunction,	//	Sub function number
				(byte)functionBlock,//	Function Block
				(byte)startingInstance	//	Starting Instance
			};

            // Register first, because the transaction id it returns is sent with the packet and
            // ties the reply back to this response delegate.
            uint transactionId = connection.RegisterCallback(WatbusFunctionCode, WatbusSubFunction, response);

            link.SendPacket(deviceType, zoneId, WatbusLinkFrameType.RequestExpectingReply, packet, transactionId);
        }

        /// <summary>
        /// To be called from MessageProcessor, this method process the response to a GetConsumerData request.
        /// </summary>
        /// <param name="packetLength">the packet length of this packet</param>
        /// <param name="packet">the packet containing data for this response</param>
        /// <param name="originalRequest">the original request being handled by this response</param>
        /// <param name="timeout">true if the request timed out without a response</param>
        internal void ProcessResponse(int packetLength, byte[] packet, ResponseData originalRequest, bool timeout)
        {
            // The callback always runs. On time-out or a mismatched reply, the block number and
            // count stay 0 and the list stays empty.
            List<FunctionBlockConsumerData> databuffer = new List<FunctionBlockConsumerData>();
            CallbackStatusInfo statusInfo = callbackStatusPool.Get();
            int FunctionBlockDataCount = 0;
            int FunctionBlockDataIterator = 0;
            int FunctionBlockNumber = 0;
            int currentFunctionBlockConsumerDataCount = 0;
            int ConsumerDataIterator = 0;
            int ParsingIndex = 0;
            bool malformedDataReceived = false;

            if (!timeout)
            {
                // When timeout is false, the packet must hold at least three bytes, because these
                // two reads come before any length check.
                byte WatbusFunction = packet[BaseFunction.FUNCTION];
                byte WatbusSubFunction = packet[BaseFunction.SUB_FUNCTION];

                //Check if the function code in the response corresponds with the function code 
                //   in the original request. If it does, this is the response we want and we can
                //   continue processing
                if (WatbusFunction == originalRequest.WatbusFunction && WatbusSubFunction == originalRequest.WatbusSubFunction)
                {
                    // Reply layout: [3] function block, [4] number of entries. Each entry is one
                    // instance byte and one consumer-count byte, followed by five bytes per
                    // consumer.
                    if (packetLength >= 5)
                    {
                        statusInfo.Status = CallbackStatus.CompletedSuccessfully;

                        FunctionBlockNumber = packet[3];	// record the function block we are working with

                        FunctionBlockDataCount = packet[4];			//	number of function blocks data
                        ParsingIndex = 5;
                        FunctionBlockDataIterator = 0;
                        while (FunctionBlockDataIterator < FunctionBlockDataCount)
                        {
                            // An entry header needs two bytes from ParsingIndex. For the first
                            // entry at index 5, the length must be at least 7.
                            if (packetLength >= ParsingIndex + 2)
                            {
                                FunctionBlockConsumerData fbData = new FunctionBlockConsumerData(FunctionBlockNumber, packet[ParsingIndex++]);
                                fbData.Consumers = new List<ConsumerData>();
                                currentFunctionBlockConsumerDataCount = packet[ParsingIndex++];
                                ConsumerDataIterator = 0;
                                while (ConsumerDataIterator < currentFunctionBlockConsumerDataCount)
                                {
                                    // A consumer takes five bytes: instance, member id high,
                                    // member id low, starting bit and bit count.
                                    if (packetLength >= ParsingIndex + 5)
                                    {
                                        int Instance = packet[ParsingIndex++];
                                        // Member id is big-endian: 0x01, 0x2C gives 300. C#
                                        // evaluates the left operand first, so the high byte is
                                        // read before the pre-increment moves to the low byte. The
                                        // next line then steps past it.
                                        int MemberId = (packet[ParsingIndex] << 8) | packet[++ParsingIndex];
                                        ParsingIndex++;
                                        int StartingBit = packet[ParsingIndex++];
                                        int BitCount = packet[ParsingIndex++];
                                        fbData.Consumers.Add(new ConsumerData(Instance, MemberId, StartingBit, BitCount));
                                    }
                                    else
                                    {
                                        malformedDataReceived = true;
                                        break;
                                    }
                                    ConsumerDataIterator++;
                                }
                                databuffer.Add(fbData);
                            }
                            else
                            {
                                //received malformed data
                                malformedDataReceived = true;
                                break;
                            }
                            FunctionBlockDataIterator++;
                        }
                        // The message reports how far parsing got. The consumer figures refer to
                        // the last entry that was being read.
                        if (malformedDataReceived)
                        {
                            statusInfo.Status = CallbackStatus.CompletedException;
                            statusInfo.Message = String.Format("Incorrect packet size in ProcessGetConsumerDataResponse, got:{0}, processed {1} of {2} instances and {3} of {4} consumers", packetLength, FunctionBlockDataIterator, FunctionBlockDataCount, ConsumerDataIterator, currentFunctionBlockConsumerDataCount);
                        }
                        else
                        {
                            statusInfo.Status = CallbackStatus.CompletedSuccessfully;
                        }
                    }
                    else
                    {
                        statusInfo.Status = CallbackStatus.CompletedException;
                        statusInfo.Message = String.Format("Incorrect packet size in ProcessGetConsumerDataResponse, got:{0}, need at least 5", packetLength);
                    }
                }
                else
                {
                    statusInfo.Status = CallbackStatus.CompletedException;

                    // Function codes of 80 and above are reported as a device exception code, not
                    // as a mismatch.
                    if (WatbusFunction >= BaseFunction.EXCEPTION_RESPONSE)
                    {
                        statusInfo.Message = String.Format("Exception response in ProcessGetConsumerDataResponse, code: {0}", WatbusFunction);
                    }
                    else
                    {
                        statusInfo.Message = String.Format("Unexpected Function code: got: {0}, expected: {1}", WatbusFunction, originalRequest.WatbusFunction);
                    }
                }
            }
            else
            {
                statusInfo.Status = CallbackStatus.Incomplete;
                statusInfo.Message = "Time out";
            }

            ConsumerDataResponse callbackmethod = (ConsumerDataResponse)originalRequest.ResponseHandler;
            try
            {
                // Exceptions from the callback are caught, so the pooled status object is still
                // freed below.
                callbackmethod(FunctionBlockNumber, FunctionBlockDataCount, databuffer, statusInfo);
            }
            catch (Exception ex)
            {
                DebugException(ex);
            }

            // Status goes back to the pool and the list is cleared, so the callback must copy
            // anything it needs before returning.
            callbackStatusPool.Free(statusInfo);
            databuffer.Clear();
        }

    } // class GetConsumerDataFunction

} // namespace Talvevan.EZZone.Watbus.Connection
