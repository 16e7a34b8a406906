/*
 * Reads a binary pack tagged UMA1 into node, joint, anchor, image, material and mesh arrays,
 * validating each count, index, float and flag as it goes. Sections come in this order because
 * later ones index earlier ones. Malformed, truncated or oversized input throws
 * InvalidDataException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
public sealed class UmaModelPack {
  public Node[] Nodes; public Joint[] Joints; public Anchor[] Anchors; public byte[][] Images;
  public Mat[] Materials; public Mesh[] Meshes;
  public sealed class Node {public string Name; public int Parent; public float[] P,Q,S;}
  public sealed class Joint {public int Node; public float[] InverseBind;}
  public sealed class Anchor {public int Node; public string Path;}
  public sealed class Mat {public string Name; public int Image; public bool Transparent;}
  public sealed class Mesh {public int Node,Material; public bool Skinned; public float[] Positions,Normals,UV,Weights;
    public int[] Joints,Indices;}
  /// <summary>
  /// Count accepts 0 through max inclusive, while Index accepts 0 through max-1, so Index with max
  /// 0 always throws.
  /// </summary>
  static int Count(BinaryReader r,int max){int v=r.ReadInt32();if(v<0||v>max)throw new InvalidDataException("Count");return v;}
  static int Index(BinaryReader r,int max){int v=r.ReadInt32();if(v<0||v>=max)throw new InvalidDataException("Index");return v;}
  /// <summary>
  /// ReadBytes returns fewer bytes at end of stream instead of throwing, hence the length check.
  /// </summary>
  static byte[] Bytes(BinaryReader r,int max){int c=Count(r,max);byte[] b=r.ReadBytes(c);if(b.Length!=c)throw new InvalidDataException("Truncated");return b;}
  static string Str(BinaryReader r){return Encoding.UTF8.GetString(Bytes(r,4096));}
  static float F(BinaryReader r){float v=r.ReadSingle();if(float.IsNaN(v)||float.IsInfinity(v))throw new InvalidDataException("Nonfinite float");return v;}
  static float[] Fs(BinaryReader r,int n){float[] v=new float[n];for(int i=0;i<n;i++)v[i]=F(r);return v;}
  static bool Flag(BinaryReader r){int v=r.ReadInt32();if(v!=0&&v!=1)throw new InvalidDataException("Flag");return v==1;}
  public static UmaModelPack Load(string path){
    using(FileStream stream=File.OpenRead(path))using(BinaryReader r=new BinaryReader(stream)){
      // The 64 MiB cap and the 4-byte minimum are checked before the tag is read.
      if(stream.Length>64L*1024*1024||stream.Length<4||Encoding.ASCII.GetString(r.ReadBytes(4))!="UMA1")throw new InvalidDataException("Magic/size");
      try{UmaModelPack p=new UmaModelPack();
        // Parent -1 marks a root. Parents may point forward, so cycles are checked only after all
        // nodes exist.
        p.Nodes=new Node[Count(r,512)];for(int i=0;i<p.Nodes.Length;i++){Node n=new Node();n.Name=Str(r);n.Parent=r.ReadInt32();if(n.Parent<-1||n.Parent>=p.Nodes.Length||n.Parent==i)throw new InvalidDataException("Parent");n.P=Fs(r,3);n.Q=Fs(r,4);n.S=Fs(r,3);p.Nodes[i]=n;}
        // Walks each parent chain; more steps than nodes means a node repeats. Example: with nodes
        // 0 and 1 parenting each other, step 3 exceeds 2 and throws.
        for(int i=0;i<p.Nodes.Length;i++){int at=i,steps=0;while(at>=0){if(++steps>p.Nodes.Length)throw new InvalidDataException("Cycle");at=p.Nodes[at].Parent;}}
        p.Joints=new Joint[Count(r,256)];HashSet<int>seen=new HashSet<int>();
        for(int i=0;i<p.Joints.Length;i++){Joint j=new Joint();j.Node=Index(r,p.Nodes.Length);if(!seen.Add(j.Node))throw new InvalidDataException("Duplicate joint");j.InverseBind=Fs(r,16);p.Joints[i]=j;}
        // seen holds the joint nodes, so each anchor sits on a distinct joint node with a unique
        // path starting with Rigidbodies/.
        p.Anchors=new Anchor[Count(r,64)];HashSet<string>paths=new HashSet<string>();HashSet<int>anchorNodes=new HashSet<int>();for(int i=0;i<p.Anchors.Length;i++){Anchor a=new Anchor();a.Node=Index(r,p.Nodes.Length);a.Path=Str(r);if(!seen.Contains(a.Node)||!anchorNodes.Add(a.Node)||!paths.Add(a.Path)||!a.Path.StartsWith("Rigidbodies/"))throw new InvalidDataException("Anchor");p.Anchors[i]=a;}
        p.Images=new byte[Count(r,64)][];for(int i=0;i<p.Images.Length;i++){byte[] b=Bytes(r,16*1024*1024);if(b.Length<8||b[0]!=137||b[1]!=80||b[2]!=78||b[3]!=71)throw new InvalidDataException("PNG");p.Images[i]=b;}
        p.Materials=new Mat[Count(r,64)];for(int i=0;i<p.Materials.Length;i++)p.Materials[i]=new Mat{Name=Str(r),Image=Index(r,p.Images.Length),Transparent=Flag(r)};
        p.Meshes=new Mesh[Count(r,64)];for(int i=0;i<p.Meshes.Length;i++){Mesh m=new Mesh();m.Node=Index(r,p.Nodes.Length);m.Material=Index(r,p.Materials.Length);m.Skinned=Flag(r);int v=Count(r,65535);if(v==0)throw new InvalidDataException("Empty mesh");
          m.Positions=new float[v*3];m.Normals=new float[v*3];m.UV=new float[v*2];if(m.Skinned){m.Joints=new int[v*4];m.Weights=new float[v*4];}
          for(int q=0;q<v;q++){for(int c=0;c<3;c++)m.Positions[q*3+c]=F(r);for(int c=0;c<3;c++)m.Normals[q*3+c]=F(r);for(int c=0;c<2;c++)m.UV[q*2+c]=F(r);
            // Four weights, each 0 to 1.001, must sum to within 0.001 of 1: 0.5, 0.3, 0.2, 0
            // passes, while 0.5, 0.5, 0.5, 0 fails.
            if(m.Skinned){for(int c=0;c<4;c++)m.Joints[q*4+c]=Index(r,p.Joints.Length);float total=0;for(int c=0;c<4;c++){float w=F(r);if(w<0||w>1.001f)throw new InvalidDataException("Weight");m.Weights[q*4+c]=w;total+=w;}if(Math.Abs(total-1)>1e-3f)throw new InvalidDataException("Weight sum");}}
          // The index count must be a positive multiple of three, with every index below this
          // mesh's vertex count v.
          int t=Count(r,1000000);if(t==0||t%3!=0)throw new InvalidDataException("Triangles");m.Indices=new int[t];for(int j=0;j<t;j++)m.Indices[j]=Index(r,v);p.Meshes[i]=m;}
        // Leftover bytes are rejected, and end-of-stream errors are rewrapped as
        // InvalidDataException.
        if(stream.Position!=stream.Length)throw new InvalidDataException("Trailing bytes");return p;
      }catch(EndOfStreamException e){throw new InvalidDataException("Truncated pack",e);}}}
}
