// The rules the jobs rest on: the pack format's checks, the placement and quality policies, the
// soft light's numbers, the shader order and the guide texts' worked examples.
using System;
using System.IO;
using System.Linq;
using Xunit;

public sealed class RuleTests
{
    /// <summary>
    /// Round-trips the sample pack through a temporary file and checks that the loader reads back
    /// the counts of nodes, joints, anchors, images, materials and meshes, one anchor path and one
    /// mesh's index count.
    /// </summary>
    [Fact]
    public void Pack_AWrittenPackLoads()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, PackWriter.Write(PackWriter.Chibi()));
        UmaModelPack pack = UmaModelPack.Load(path);
        File.Delete(path);
        Assert.Equal(new[] { 19, 12, 9, 1, 4, 4 }, new[] { pack.Nodes.Length, pack.Joints.Length, pack.Anchors.Length, pack.Images.Length, pack.Materials.Length, pack.Meshes.Length });
        Assert.Equal("Rigidbodies/Torso", pack.Anchors[1].Path);
        // Thirty-six indices in the first mesh are twelve triangles of three indices each.
        Assert.Equal(36, pack.Meshes[0].Indices.Length);
    }

    /// <summary>
    /// Each case breaks one rule and expects Load to throw InvalidDataException with exactly that
    /// message; the anchor node and anchor path faults share the message Anchor.
    /// </summary>
    [Theory]
    [InlineData("magic", "Magic/size")]
    [InlineData("cycle", "Cycle")]
    [InlineData("duplicate joint", "Duplicate joint")]
    [InlineData("anchor off a joint", "Anchor")]
    [InlineData("anchor path", "Anchor")]
    [InlineData("image", "PNG")]
    [InlineData("weight sum", "Weight sum")]
    [InlineData("triangles", "Triangles")]
    [InlineData("truncated", "Truncated pack")]
    [InlineData("trailing", "Trailing bytes")]
    public void Pack_RejectsEachBrokenRule(string rule, string message)
    {
        UmaModelPack pack = PackWriter.Chibi();
        // Makes the first node a child of node 2, which in the sample pack closes a loop in the
        // parent chain.
        if (rule == "cycle") pack.Nodes[0].Parent = 2;
        // Points joint 1 at node 0, so two joints sit on one node.
        if (rule == "duplicate joint") pack.Joints[1].Node = 0;
        // Node 10 carries no joint in the sample pack, so the anchor hangs off a plain node.
        if (rule == "anchor off a joint") pack.Anchors[0].Node = 10;
        if (rule == "anchor path") pack.Anchors[0].Path = "Hip";
        // Replaces the first image with eight bytes that the image check refuses.
        if (rule == "image") pack.Images[0] = new byte[] { 71, 73, 70, 56, 57, 97, 0, 0 };
        // Setting the first weight to .5 takes that vertex's weights off the sum the loader
        // requires.
        if (rule == "weight sum") pack.Meshes[0].Weights[0] = .5f;
        // Keeping 35 of the 36 indices leaves a count that is not a multiple of three.
        if (rule == "triangles") pack.Meshes[0].Indices = pack.Meshes[0].Indices.Take(35).ToArray();
        // Pack-level faults are set before writing, because the writer serialises the pack as
        // given; byte-level faults are applied to the written bytes afterwards.
        byte[] bytes = PackWriter.Write(pack);
        // Changes one header byte so that the magic or size check fails.
        if (rule == "magic") bytes[3] = 50;
        // Dropping the last two bytes makes the reader run out of data; one extra zero byte after
        // a complete pack is refused as trailing.
        if (rule == "truncated") bytes = bytes.Take(bytes.Length - 2).ToArray();
        if (rule == "trailing") bytes = bytes.Concat(new byte[1]).ToArray();
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        // The file is deleted in finally, so a failed assertion still leaves no temporary file
        // behind.
        try
        {
            Assert.Equal(message, Assert.Throws<InvalidDataException>(() => UmaModelPack.Load(path)).Message);
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>
    /// SegmentT is checked against projections of a point onto the segment from (0,0,0) to (2,0,0):
    /// (1,5,0) lands at t = 1/2, (-3,0,0) and (9,0,0) clamp to 0 and 1, and a segment whose two
    /// ends coincide gives 0.
    /// </summary>
    [Fact]
    public void QualityPolicy_SegmentsPenetrationAndTheImprovementMargin()
    {
        Assert.Equal(.5f, QualityPolicy.SegmentT(1, 5, 0, 0, 0, 0, 2, 0, 0));
        Assert.Equal(0f, QualityPolicy.SegmentT(-3, 0, 0, 0, 0, 0, 2, 0, 0));
        Assert.Equal(1f, QualityPolicy.SegmentT(9, 0, 0, 0, 0, 0, 2, 0, 0));
        Assert.Equal(0f, QualityPolicy.SegmentT(9, 0, 0, 1, 1, 1, 1, 1, 1));
        // The expected depths match the first value less the second and third, floored at zero:
        // .05 − .03 − .01 = .01, while .05 − .06 is negative and gives 0.
        Assert.Equal(.01f, QualityPolicy.Penetration(.05f, .03f, .01f), 6);
        Assert.Equal(0f, QualityPolicy.Penetration(.05f, .06f, 0f));
        // A drop from 1 to .99 is accepted but a drop of 1e-6 is not, so a new score must undercut
        // the old one by a margin between those two sizes.
        Assert.True(QualityPolicy.Accept(1f, .99f));
        Assert.False(QualityPolicy.Accept(1f, 1f - 1e-6f));
    }

    /// <summary>
    /// Physical holds only when the feature is enabled, supported and has a graph, with one or two
    /// hands, a shift of at most .3 (.31 and NaN fail) and a rest height that is positive and
    /// finite.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, 1, .3f, 1.2f, true)]
    [InlineData(true, true, true, 2, 0f, 1.2f, true)]
    [InlineData(false, true, true, 1, 0f, 1.2f, false)]
    [InlineData(true, false, true, 1, 0f, 1.2f, false)]
    [InlineData(true, true, false, 1, 0f, 1.2f, false)]
    [InlineData(true, true, true, 0, 0f, 1.2f, false)]
    [InlineData(true, true, true, 3, 0f, 1.2f, false)]
    [InlineData(true, true, true, 1, .31f, 1.2f, false)]
    [InlineData(true, true, true, 1, float.NaN, 1.2f, false)]
    [InlineData(true, true, true, 1, 0f, 0f, false)]
    [InlineData(true, true, true, 1, 0f, float.PositiveInfinity, false)]
    public void WeaponPlacementPolicy_Physical(bool enabled, bool supported, bool graph, int hands, float shift, float restHeight, bool expected)
    {
        Assert.Equal(expected, WeaponPlacementPolicy.Physical(enabled, supported, graph, hands, shift, restHeight));
    }

    /// <summary>
    /// Joint and grip errors of .01 pass and .011 fail; an after value of .2 against a before value
    /// of .1 is refused, while equal values pass.
    /// </summary>
    [Theory]
    [InlineData(.01f, .01f, .2f, .2f, true)]
    [InlineData(.011f, 0f, 0f, 0f, false)]
    [InlineData(0f, .011f, 0f, 0f, false)]
    [InlineData(0f, 0f, .1f, .2f, false)]
    public void WeaponPlacementPolicy_Accept(float jointWorld, float grip, float before, float after, bool expected)
    {
        Assert.Equal(expected, WeaponPlacementPolicy.Accept(jointWorld, grip, before, after));
    }

    [Fact]
    public void SoftLight_WorkedNumbers()
    {
        // Facing away from the key (.45, .5, .7): fully shadowed, and hair deepens 0.91 to 0.793.
        Assert.Equal(new[] { .91f, .9f, .94f }, SoftLight.Rgb(-.45f, -.5f, -.7f).Select(v => (float)Math.Round(v, 3)));
        Assert.Equal(new[] { .793f, .76f, .88f }, SoftLight.HairRgb(-.45f, -.5f, -.7f).Select(v => (float)Math.Round(v, 3)));
        // Facing the key itself leaves hair at full white.
        Assert.Equal(new[] { 1f, 1f, 1f }, SoftLight.HairRgb(.45f, .5f, .7f).Select(v => (float)Math.Round(v, 3)));
        // A zero normal also gives plain white.
        Assert.Equal(new[] { 1f, 1f, 1f }, SoftLight.Rgb(0f, 0f, 0f));
        // Surrounding whitespace is ignored, and a missing setting means off.
        Assert.True(SoftLight.Enabled(" Soft\n"));
        Assert.False(SoftLight.Enabled(null));
    }

    [Fact]
    public void ShaderSelection_TriesInOrderAndMayFindNone()
    {
        // With the flag off and every shader found, Unlit/Texture is chosen.
        Assert.Equal("Unlit/Texture", ShaderSelection.Choose(false, n => true));
        // With the flag on, Standard is taken ahead of the Particles shader when both exist, and
        // the Particles shader only when it is the sole one found; when no shader is found the
        // result is null.
        Assert.Equal("Standard", ShaderSelection.Choose(true, n => n != "Unlit/Transparent"));
        Assert.Equal("Particles/Standard Unlit", ShaderSelection.Choose(true, n => n.StartsWith("Particles")));
        Assert.Null(ShaderSelection.Choose(false, n => false));
    }

    [Fact]
    public void Descriptions_FollowTheWorkedExamples()
    {
        UmaRoster.Entry oguri = UmaRoster.Entries.Single(e => e.Name == "Oguri Cap");
        // The English text joins the native unit's name and the cost; the Chinese flag switches to
        // the bilingual title and translated labels.
        Assert.Equal("Oguri Cap\nNative unit: Knight   Cost: 120\nSword and shield. Use to lead an advance.", UmaUnitGuide.Describe(oguri, 120, false));
        Assert.Equal("小栗帽 / Oguri Cap\n对应：Knight   费用：120\n剑盾攻防兼备；适合带队推进。", UmaUnitGuide.Describe(oguri, 120, true));
        // Health 3.14159 is shown as 3.14, and a weapon text of Sword that the entry maps to a
        // greatsword is shown in parentheses after it.
        string[] lines = UmaDetailedGuide.Describe(UmaRoster.Entries.Single(e => e.Name == "Gold Ship"), 200, 3.14159f, "Sword").Split('\n');
        Assert.Equal(new[] { "黄金船 / Gold Ship", "原版 / Native: The King", "血量 HP: 3.14    费用 Cost: 200", "武器 Weapon: 巨剑 / Greatsword (Sword)",
            "攻击与特性 / Attack & traits: 重型横扫，高耐久", "Heavy sweeping strikes and high durability", "战术 / Tactics: 重剑高耐久前排；防范集火。",
            "Heavy sword frontline. Protect from concentrated ranged fire.", "趣味 / Flavor: 黄金船的王国，规则由她决定。", "Gold Ship makes the rules of her kingdom." }, lines);
        // With an empty weapon text the entry's own weapon is shown without parentheses, and 12.5
        // keeps its one decimal.
        Assert.Contains("血量 HP: 12.5    费用 Cost: 1\n武器 Weapon: 单手剑 / Sword\n", UmaDetailedGuide.Describe(UmaRoster.Entries[1], 1, 12.5f, ""));
        // An entry whose unit key the guides have no text for, and a null entry, both give an
        // empty string rather than an exception.
        var unknown = new UmaRoster.Entry(1, "Nobody", "Nothing", "nobody.umabin", null, "UNIT_NONE");
        Assert.Equal("", UmaUnitGuide.Describe(unknown, 1, false));
        Assert.Equal("", UmaDetailedGuide.Describe(unknown, 1, 1f, ""));
        Assert.Equal("", UmaDetailedGuide.Describe(null, 1, 1f, ""));
    }
}
