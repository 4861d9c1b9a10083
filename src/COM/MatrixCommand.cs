/*
 * Passes the file path straight to CommandBase and adds nothing of its own.
 */
namespace VWC.COM
{
    /// <summary>
    /// 矩阵命令文件（matrix\厂家.matrix）
    /// </summary>
    public class MatrixCommand : CommandBase
    {
        public MatrixCommand(string file) : base(file)
        {
        }
    }
}
