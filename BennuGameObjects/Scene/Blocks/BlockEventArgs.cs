/*
 * Carries one Block, set once in the constructor and readable afterward.
 */
namespace BennuGameObjects.Scene.Blocks {
    public class BlockEventArgs {
        private Block block;
        public Block Block { get { return block; } }

        public BlockEventArgs(Block newBlock) {
            block = newBlock;
        }
    }
}
