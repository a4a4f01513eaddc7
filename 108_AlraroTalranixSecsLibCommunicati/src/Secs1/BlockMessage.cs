using System;
using System.Collections.Generic;
using System.Linq;

namespace Alraro.Talranix.SecsLib.Communication.Secs1
{
	/// <summary>
	/// Contains all blocks received
	/// </summary>
  class BlockMessage
  {
    private List<Block>  savedBlocks;

    public BlockMessage()
    {
			savedBlocks = new List<Block>();
    }

    /// <summary>
    /// Adds a block
    /// </summary>
    /// <param name="block">block to add</param>
    public void Add(Block block)
    {
			// Blocks keep arrival order; the duplicate check walks them all.
			savedBlocks.Add(block);
    }
    /// <summary>
    /// Counts saved blocks
    /// </summary>
    public int Count
    {
      get
      {
				return savedBlocks.Count; 
      }
    }
    /// <summary>
    /// Returns a blocks
    /// </summary>
    /// <param name="index">index of the block to return</param>
    public Block GetBlock(int index)
    {
      // Returns null past the end, but a negative index throws.
      if (index < this.savedBlocks.Count)
      {
        return this.savedBlocks[index];
      }
      return null;
    }

  }
}
