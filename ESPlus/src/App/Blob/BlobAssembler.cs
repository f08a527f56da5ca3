/*
 * Reassembles a blob that arrives as numbered fragments into one Information object. Each
 * OnReceive call stores a fragment under its index and records the index of the fragment flagged
 * as last. TryAssemble then checks that every index from 0 to that last index is present. When
 * they are, it joins the fragments in index order and returns the result; otherwise it returns
 * null. Source, destination and information type go unchanged into the assembled Information, and
 * one lock serializes receiving and assembling.
 */
using System;
using ESPlus.Application;
using ESBasic.ObjectManagement.Managers;
using ESBasic;

namespace App.Blob
{
    /// <summary>
    /// 可以组装碎片数据的对象
    /// </summary>
    class BlobAssembler
    {
        #region 成员

        /// <summary>
        /// 碎片池
        /// </summary>
        private ObjectManager<int, BlobFragmentContract> fragmentPool = new ObjectManager<int, BlobFragmentContract>();

        /// <summary>
        /// 最后一个碎片的编号
        /// </summary>
        private int lastFragmentIndex = -1;

        /// <summary>
        /// These four values play no part in assembly; they are copied into the Information that
        /// TryAssemble returns, so setters called before the completing fragment arrives change
        /// that result.
        /// </summary>
        private int blobID = 0;
        private string sourceID = "";
        private string destID = "";
        private int informationType = 0; //信息类型

        private object lockObj = new object();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_blobID"></param>
        /// <param name="_sourceID"></param>
        /// <param name="_destID"></param>
        /// <param name="_informationType"></param>
        public BlobAssembler(int _blobID, string _sourceID,  string _destID, int _informationType)
        {
            this.blobID = _blobID;
            this.sourceID = _sourceID;
            this.destID = _destID;
            this.informationType = _informationType;
        }

        public int BlobId()
        {
            return this.blobID;
        }

        public void SetBlobId(int value)
        {
            this.blobID = value;
        }


        public string SourceId()
        {
            return this.sourceID;
        }

        public void SetSourceId(string value)
        {
            this.sourceID = value;
        }

        public string DestinationId()
        {
            return this.destID;
        }

        public void SetDestinationId(string value)
        {
            this.destID = value;
        }

        public int InformationType()
        {
            return this.informationType;
        }

        public void SetInformationType(int value)
        {
            this.informationType = value;
        }

        /// <summary>
        /// Fragments may come in any order, so the one flagged as last can be stored before lower
        /// indices; the method returns null until the fragment that completes the set arrives.
        /// </summary>
        public Information OnReceive(BlobFragmentContract contract)
        {
            // Recording the last index, adding to the pool and checking for completeness happen
            // under one lock, so concurrent callers never assemble from a half-updated pool.
            lock (this.lockObj)
            {
                if (contract.IsLast)
                {
                    this.lastFragmentIndex = contract.FragmentIndex;
                }

                this.fragmentPool.Add(contract.FragmentIndex, contract);

                return this.TryAssemble();
            }
        }
       
        #endregion

        #region 私有方法

        /// <summary>
        /// 尝试组装碎片
        /// </summary>
        /// <returns></returns>
        private Information TryAssemble()
        {
            if (this.lastFragmentIndex < 0)
            {
                return null; //最后一个碎片的编号都不知道, 组装无从谈起
            }

            //求碎片池的总长度
            int bufferLength = 0;
            // For fragments 0, 1 and 2 with lengths 4, 4 and 2, bufferLength becomes 10; a gap,
            // seen here as a null from Get, stops the attempt and returns null.
            for (int i = 0; i <= this.lastFragmentIndex; i++)
            {
                BlobFragmentContract fragment = this.fragmentPool.Get(i);
                if (null == fragment)
                {
                    return null; //只要有一片碎片为空, 组装无从谈起
                }
                bufferLength += fragment.Fragment.Length;
            }

            //组装数据
            byte[] buffer = new byte[bufferLength];
            // This second pass copies at running offsets 0, 4 and 8 in that example, so byte order
            // follows fragment index rather than arrival order; pooled indices above
            // lastFragmentIndex are ignored.
            for (int i = 0, index = 0; i <= this.lastFragmentIndex; i++)
            {
                BlobFragmentContract fragment = this.fragmentPool.Get(i);
                Buffer.BlockCopy(fragment.Fragment, 0, buffer, index, fragment.Fragment.Length);
                index += fragment.Fragment.Length;
            }

            //返回结果
            return new Information(this.sourceID, this.destID, this.informationType, buffer);
        }
        #endregion
    }
}
