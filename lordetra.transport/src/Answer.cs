/*
 * Collects the reply packets for one received packet and sends them back through the transport the
 * packet came from. Packets are added with Add. Do then stamps each one with the parent's PointID
 * and with AnswerID set to the parent's Index, and sends them in order. Dispose disposes every
 * collected packet and drops the list, after which Add(DataPacket) throws.
 */
using System;
using System.Collections.Generic;
using lordetra.transport.exceptions;
using lordetra.transport.messages;

namespace lordetra.transport
{
    public class Answer : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose, which Add(DataPacket) checks before adding.
        /// </summary>
        private List<DataPacket> _packets = new List<DataPacket>();
        private DataPacket _parent;
        private ITransport _source;
        public Answer(DataPacket packet, ITransport source)
        {
            _parent = packet;
            _source = source;
        }

        public bool HasData => _packets.Count > 0;
        public List<DataPacket> Packets => _packets;

        public void Dispose()
        {
            if (_packets != null)
            {
                foreach (DataPacket packet in _packets)
                {
                    packet.Dispose();
                }

                _packets.Clear();
                _packets = null;
            }

            _parent = null;
        }

        public void Add(DataPacket packet)
        {
            if (_packets == null)
            {
                throw new Exception("Ответ уничтожен");
            }

            _packets.Add(packet);
        }

        public void Add(object obj)
        {
            _packets.Add(new DataClass(obj));
        }

        /// <summary>
        /// Returns false without sending when there is no transport. It stops at the first packet
        /// whose Send returns false or throws, so later packets are not sent. A reply with no
        /// packets throws IPCEmptyAnswerException instead of returning.
        /// </summary>
        public bool Do()
        {
            var r = true;

            if (_source == null)
            {
                return false;
            }


            if (_packets != null && _packets.Count > 0)
            {
                foreach (DataPacket packet in _packets)
                {
                    // Every reply carries the request's PointID, and the request's Index as
                    // AnswerID. For a request with Index 7, each reply packet gets AnswerID 7.
                    packet.Header.PointID = _parent.Header.PointID;
                    packet.Header.AnswerID = _parent.Header.Index;


                    try
                    {
                        if (!_source.Send(packet))
                        {
                            r = false;
                            break;
                        }
                    }
                    catch
                    {
                        r = false;
                        break;
                    }
                }
            }
            else
            {
                throw new IPCEmptyAnswerException();
            }

            return r;
        }
    }
}
