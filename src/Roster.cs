/*
 * Defines a fixed set of 50 custom units and the bilingual advice shown for each of them.
 * UmaRoster.Entries pairs each numeric Id with an English name, the native game unit it stands on
 * (BaseName and BaseKey), and a .umabin file name. UmaUnitGuide.Data holds Chinese names and
 * English and Chinese advice under the same Ids, 196260101 through 196260150, so every roster
 * entry has a guide. Describe joins one entry, its guide and a caller-supplied cost into a
 * three-line text.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;

/// <summary>
/// Static holder for the roster. It has no setup code, so the array below is ready as soon as the
/// class is first touched.
/// </summary>
public static class UmaRoster
{
    /// <summary>
    /// Immutable record for one unit. Every field is readonly and is assigned once in the
    /// constructor, so an entry cannot change after the array is built.
    /// </summary>
    public sealed class Entry
    {
        /// <summary>
        /// Id is the lookup key that links an entry to its advice in UmaUnitGuide.Data. Changing an
        /// Id here without changing the matching key there makes Describe return an empty string
        /// for that unit.
        /// </summary>
        public readonly int Id;
        /// <summary>
        /// Name is the English display name, BaseName is the readable name of the native unit, and
        /// File is a file name ending in .umabin. BaseKey is an uppercase key for the native unit.
        /// Voice is null in every entry, so any reader of it must handle null.
        /// </summary>
        public readonly string Name, BaseName, File, Voice, BaseKey;
        /// <summary>
        /// Arguments are positional and all strings after the Id, so swapping two of them still
        /// compiles. For example, passing the file name where the name belongs would silently show
        /// "tokai_teio.umabin" as a unit name.
        /// </summary>
        public Entry(int id, string name, string baseName, string file, string voice, string baseKey)
        { Id = id; Name = name; BaseName = baseName; File = file; Voice = voice; BaseKey = baseKey; }
    }

    /// <summary>
    /// Entries are listed in ascending Id order, from 196260101 to 196260150. The readonly modifier
    /// fixes only the array reference; the slots inside the array can still be reassigned by any
    /// code that holds it.
    /// </summary>
    public static readonly Entry[] Entries = new Entry[]
    {
        new Entry(196260101, "Tokai Teio", "Boxer", "tokai_teio.umabin", null, "UNIT_LEGACY_LEG_BOXER"),
        new Entry(196260102, "Mejiro McQueen", "Squire", "mejiro_mcqueen.umabin", null, "UNIT_MEDIEVAL_SQUIRE"),
        new Entry(196260103, "Special Week", "Archer", "special_week.umabin", null, "UNIT_MEDIEVAL_ARCHER"),
        new Entry(196260104, "Silence Suzuka", "Sarissa", "silence_suzuka.umabin", null, "UNIT_ANCIENT_SARISSA"),
        new Entry(196260105, "Gold Ship", "The King", "gold_ship.umabin", null, "UNIT_MEDIEVAL_THEKING"),
        new Entry(196260106, "Rice Shower", "Ninja", "rice_shower.umabin", null, "UNIT_ASIA_NINJA"),
        new Entry(196260107, "Super Creek", "Healer", "super_creek.umabin", null, "UNIT_MEDIEVAL_PRIEST"),
        new Entry(196260108, "Taiki Shuttle", "Musketeer", "taiki_shuttle.umabin", null, "UNIT_RENAISSANCE_MUSKET"),
        new Entry(196260109, "Oguri Cap", "Knight", "oguri_cap.umabin", null, "UNIT_MEDIEVAL_KNIGHT"),
        new Entry(196260110, "Daiwa Scarlet", "Brawler", "daiwa_scarlet.umabin", null, "UNIT_VIKING_BRAWLER"),
        new Entry(196260111, "Vodka", "Berserker", "vodka.umabin", null, "UNIT_VIKING_BERSERKER"),
        new Entry(196260112, "Haru Urara", "Clubber", "haru_urara.umabin", null, "UNIT_TRIBAL_CLUB"),
        new Entry(196260113, "Symboli Rudolf", "Shogun", "symboli_rudolf.umabin", null, "UNIT_SECRET_SHOGUN"),
        new Entry(196260114, "Agnes Tachyon", "Firework Archer", "agnes_tachyon.umabin", null, "UNIT_ASIA_ARCHER_FIREWORK"),
        new Entry(196260115, "Sakura Bakushin O", "Headbutter", "sakura_bakushin_o.umabin", null, "UNIT_VIKING_HEADBUTTER"),
        new Entry(196260116, "Kitasan Black", "Cheerleader", "kitasan_black.umabin", null, "UNIT_SECRET_CHEERLEADER"),
        new Entry(196260117, "Mihono Bourbon", "Halberd", "mihono_bourbon.umabin", null, "UNIT_RENAISSANCE_HALBERD"),
        new Entry(196260118, "Twin Turbo", "Jester", "twin_turbo.umabin", null, "UNIT_SECRET_JESTER"),
        new Entry(196260119, "Satono Diamond", "Monk", "satono_diamond.umabin", null, "UNIT_ASIA_MONK"),
        new Entry(196260120, "Nice Nature", "Bard", "nice_nature.umabin", null, "UNIT_MEDIEVAL_BANJO"),
        new Entry(196260121, "Maruzensky", "Valkyrie", "maruzensky.umabin", null, "UNIT_VIKING_VALKYRIE"),
        new Entry(196260122, "Grass Wonder", "Samurai", "grass_wonder.umabin", null, "UNIT_ASIA_SAMURAI"),
        new Entry(196260123, "El Condor Pasa", "Chieftain", "el_condor_pasa.umabin", null, "UNIT_TRIBAL_CHIEFTAIN"),
        new Entry(196260124, "T.M. Opera O", "Hoplite", "tm_opera_o.umabin", null, "UNIT_ANCIENT_HOPLITE"),
        new Entry(196260125, "Narita Brian", "Jarl", "narita_brian.umabin", null, "UNIT_VIKING_JARL"),
        new Entry(196260126, "Air Groove", "Spear Thrower", "air_groove.umabin", null, "UNIT_TRIBAL_THROWER_SPEAR"),
        new Entry(196260127, "Tamamo Cross", "Farmer", "tamamo_cross.umabin", null, "UNIT_FARMER_PITCHFORK"),
        new Entry(196260128, "Manhattan Cafe", "Hay Baler", "manhattan_cafe.umabin", null, "UNIT_FARMER_HAY"),
        new Entry(196260129, "Hishi Amazon", "Captain", "hishi_amazon.umabin", null, "UNIT_PIRATE_CAPTAIN"),
        new Entry(196260130, "Biwa Hayahide", "The Teacher", "biwa_hayahide.umabin", null, "UNIT_SECRET_TEACHER"),
        new Entry(196260131, "Mayano Top Gun", "Balloon Archer", "mayano_top_gun.umabin", null, "UNIT_RENAISSANCE_BALLOON_ARCHER"),
        new Entry(196260132, "Winning Ticket", "Painter", "winning_ticket.umabin", null, "UNIT_RENAISSANCE_PAINTER"),
        new Entry(196260133, "Eishin Flash", "Fencer", "eishin_flash.umabin", null, "UNIT_RENAISSANCE_FENCER"),
        new Entry(196260134, "Smart Falcon", "Blunderbuss", "smart_falcon.umabin", null, "UNIT_PIRATE_BLUNDERBUSS"),
        new Entry(196260135, "Narita Taishin", "Vampire", "narita_taishin.umabin", null, "UNIT_HALLOWEEN_VAMPIREBITER"),
        new Entry(196260136, "Meisho Doto", "Reaper", "meisho_doto.umabin", null, "UNIT_HALLOWEEN_REAPER"),
        new Entry(196260137, "King Halo", "Mace Spinner", "king_halo.umabin", null, "UNIT_SECRET_MACESPINNER"),
        new Entry(196260138, "Matikanefukukitaru", "Potionseller", "matikanefukukitaru.umabin", null, "UNIT_FARMER_POTIONSELLER"),
        new Entry(196260139, "Seiun Sky", "Fan Bearer", "seiun_sky.umabin", null, "UNIT_SECRET_FANBEARER"),
        new Entry(196260140, "Nishino Flower", "Present Elf", "nishino_flower.umabin", null, "UNIT_SECRET_THROWER_PRESENT"),
        new Entry(196260141, "Agnes Digital", "CLAMS", "agnes_digital.umabin", null, "UNIT_SECRET_THROWER_CLAM"),
        new Entry(196260142, "Mejiro Palmer", "Monkey King", "mejiro_palmer.umabin", null, "UNIT_ASIA_MONKEY_KING"),
        new Entry(196260143, "Matikanetannhauser", "Cupid", "matikanetannhauser.umabin", null, "UNIT_SECRET_CUPID"),
        new Entry(196260144, "Fine Motion", "Ice Mage", "fine_motion.umabin", null, "UNIT_SECRET_ICEMAGE"),
        new Entry(196260145, "Curren Chan", "Witch", "curren_chan.umabin", null, "UNIT_SECRET_WITCH_BROOM"),
        new Entry(196260146, "Yamanin Zephyr", "Shouter", "yamanin_zephyr.umabin", null, "UNIT_SECRET_SHOUTER"),
        new Entry(196260147, "Sakura Chiyono O", "Bomb on a Stick", "sakura_chiyono_o.umabin", null, "UNIT_SECRET_BOMBONASTICK"),
        new Entry(196260148, "Sweep Tosho", "Necromancer", "sweep_tosho.umabin", null, "UNIT_SECRET_NECROMANCER"),
        new Entry(196260149, "Admire Vega", "Solar Architect", "admire_vega.umabin", null, "UNIT_SECRET_SOLARARCHITECT"),
        new Entry(196260150, "Fuji Kiseki", "Chronomancer", "fuji_kiseki.umabin", null, "UNIT_FANTASYGOOD_TIMENINJA")
    };
}

/// <summary>
/// Bilingual advice table keyed by roster Id. Its only public member is Describe, which turns an
/// entry plus a cost into display text in either language.
/// </summary>
public static class UmaUnitGuide
{
    /// <summary>
    /// ChineseName is the character's Chinese name; EnglishText and ChineseText are the advice. The
    /// English name comes from Entry.Name.
    /// </summary>
    public sealed class Guide
    {
        /// <summary>
        /// All three strings come from the constructor and never change. The English unit name is
        /// not stored here because Describe takes it from the Entry.
        /// </summary>
        public readonly string ChineseName, EnglishText, ChineseText;
        /// <summary>
        /// Parameter order is Chinese name, English advice, then Chinese advice. Swapping the last
        /// two would put each text under the wrong language without any error.
        /// </summary>
        public Guide(string cn,string en,string zh){ChineseName=cn;EnglishText=en;ChineseText=zh;}
    }

    /// <summary>
    /// Keys match the roster Ids one to one. The initializer calls Add for each pair, so a repeated
    /// key throws while the class initializes. After that, any use of UmaUnitGuide fails with a
    /// TypeInitializationException.
    /// </summary>
    static readonly Dictionary<int,Guide> Data=new Dictionary<int,Guide>
    {
        {196260101,new Guide("东海帝王","Close-range boxer. Deploy in groups against light infantry.","近身拳击；成群对付轻型步兵。")},
        {196260102,new Guide("目白麦昆","Basic sword infantry. Use as a cheap frontline.","基础剑士；适合廉价前排。")},
        {196260103,new Guide("特别周","Ranged arrows. Keep behind melee units.","远程弓箭；放在近战后方。")},
        {196260104,new Guide("无声铃鹿","Long pike with reach. Use against approaching melee.","长矛攻击距离远；抵挡冲锋。")},
        {196260105,new Guide("黄金船","Heavy sword frontline. Protect from concentrated ranged fire.","重剑高耐久前排；防范集火。")},
        {196260106,new Guide("米浴","Throws shuriken rapidly. Keep at range.","快速投掷手里剑；保持距离。")},
        {196260107,new Guide("超级小溪","Heals nearby allies. Pair with durable frontline units.","治疗友军；搭配高耐久前排。")},
        {196260108,new Guide("大树快车","Long-range musket fire. Protect during reloads.","远程火枪；装填期间需要保护。")},
        {196260109,new Guide("小栗帽","Sword and shield. Use to lead an advance.","剑盾攻防兼备；适合带队推进。")},
        {196260110,new Guide("大和赤骥","Shielded melee infantry. Screen ranged allies.","盾牌近战；掩护后方远程。")},
        {196260111,new Guide("伏特加","Leaps into the enemy formation. Good for disruption.","跳跃突入敌阵；扰乱阵型。")},
        {196260112,new Guide("春乌拉拉","Low-cost club infantry. Use in groups.","低价棍棒近战；适合成群使用。")},
        {196260113,new Guide("鲁铎象征","Elite sword fighter. Use against enemy frontline.","高级剑士；对抗敌方前排。")},
        {196260114,new Guide("爱丽速子","Firework arrows cause disruptive knockback. Keep at range.","烟花箭造成混乱与击退；保持距离。")},
        {196260115,new Guide("樱花进王","Headbutt attacks knock opponents back. Use to break lines.","头槌击退；破坏敌方阵线。")},
        {196260116,new Guide("北部玄驹","Boosts allied attack rate. Pair with strong attackers.","提高友军攻击速度；搭配强力输出。")},
        {196260117,new Guide("美浦波旁","Long-reach halberd. Position behind front line.","长柄战戟；放在前排之后。")},
        {196260118,new Guide("双涡轮","Agile melee dodges attacks. Use against isolated targets.","灵活闪避近战；适合对付落单敌人。")},
        {196260119,new Guide("里见光钻","Staff melee fighter. Use for sustained frontline combat.","长棍近战；持续前排作战。")},
        {196260120,new Guide("优秀素质","Distracts enemies while retreating. Use to split formations.","吸引敌人并逃跑；分散敌阵。")},
        {196260121,new Guide("丸善斯基","Flying melee attacker. Can approach from above.","飞行近战突击；从上方接近。")},
        {196260122,new Guide("草上飞","Sword fighter with projectile deflection. Use against archers.","剑术与远程格挡；克制弓手。")},
        {196260123,new Guide("神鹰","Dual-wield melee bruiser. Push into infantry.","双持近战；冲入步兵阵型。")},
        {196260124,new Guide("好歌剧","Spear and shield. Useful as a defensive line.","矛盾防线；适合防守。")},
        {196260125,new Guide("成田白仁","Heavy axe and powerful special attacks. Lead the charge.","重斧与强力特殊攻击；带队冲锋。")},
        {196260126,new Guide("气槽","Throws spears. Protect with infantry.","远程投矛；需步兵保护。")},
        {196260127,new Guide("玉藻十字","Cheap pitchfork infantry with reach.","低价草叉步兵；有一定攻击距离。")},
        {196260128,new Guide("曼城茶座","Hay armor helps resist projectiles. Screen allies.","草捆护甲帮助抵挡远程攻击；掩护友军。")},
        {196260129,new Guide("菱亚马逊","Gun and sword. Flexible close-to-mid-range fighter.","枪剑结合；中近距离灵活作战。")},
        {196260130,new Guide("琵琶晨光","Parries attacks. Use against melee opponents.","近战招架；对抗近战敌人。")},
        {196260131,new Guide("摩耶重炮","Balloon arrows lift targets. Disrupt high-value units.","气球箭抬起敌人；干扰高价值单位。")},
        {196260132,new Guide("胜利奖券","Cheap evasive melee. Use to distract attackers.","廉价闪避近战；吸引火力。")},
        {196260133,new Guide("荣进闪耀","Fencing sword and evasive melee. Duel opponents.","刺剑与闪避；适合单挑。")},
        {196260134,new Guide("醒目飞鹰","Short-range spread shot. Use against clustered targets.","近距离散射；对付密集敌人。")},
        {196260135,new Guide("成田大进","Transforms into a bat to approach enemies.","变成蝙蝠接近敌人。")},
        {196260136,new Guide("名将怒涛","Large scythe and sweeping attacks. Use against crowds.","大镰刀范围攻击；对付人群。")},
        {196260137,new Guide("圣王光环","Spinning mace attack. Disrupt groups.","旋转钉锤；扰乱敌群。")},
        {196260138,new Guide("待兼福来","Throws potions that disrupt enemies. Stay behind frontline.","投掷药水扰乱敌人；留在后方。")},
        {196260139,new Guide("青云天空","Blows enemies away with a fan. Control enemy positioning.","扇风吹飞敌人；控制位置。")},
        {196260140,new Guide("西野花","Throws presents that spawn random units. Expect unpredictable results.","投掷礼物随机召唤单位；结果不可预测。")},
        {196260141,new Guide("爱丽数码","Throws clams that swarm enemies. Protect the summoner.","释放蛤蜊围攻敌人；保护召唤者。")},
        {196260142,new Guide("目白善信","Creates clones to overwhelm enemy units.","创造分身围攻敌方。")},
        {196260143,new Guide("待兼唐怀瑟","Heart arrows make enemies fall in love. Disrupt their attacks.","爱心箭让敌人坠入爱河；干扰攻击。")},
        {196260144,new Guide("美妙姿势","Ice projectiles and freezing effects. Slow or freeze enemies.","冰冻远程攻击；减速或冻结敌人。")},
        {196260145,new Guide("真机伶","Casts curses with magic. Keep behind frontline.","施放诅咒；安排在前排之后。")},
        {196260146,new Guide("山人西风","Shouts to knock enemies back. Use near edges.","声波击退；适合地图边缘。")},
        {196260147,new Guide("樱花千代王","Explosive melee attack. Avoid relying on it as a durable frontline.","爆炸近战；不宜充当持久前排。")},
        {196260148,new Guide("东商变革","Necromancy turns defeated targets into skeletons. Protect the caster.","亡灵魔法将目标转化为骷髅；保护施法者。")},
        {196260149,new Guide("爱慕织姬","Creates damaging sun-shaped areas. Target clustered enemies.","创造阳光范围攻击；对付密集敌群。")},
        {196260150,new Guide("富士奇石","Manipulates time with special attacks. High-value magical fighter.","时间操控特殊攻击；高价值魔法单位。")}
    };

    /// <summary>
    /// Builds three lines: the name line, the native unit with its cost, and the advice. In Chinese
    /// mode the first line is "ChineseName / Name" and the labels are 对应 and 费用. For example, the
    /// Tokai Teio entry with cost 100 and chinese false gives "Tokai Teio\nNative unit: Boxer
    /// Cost: 100\nClose-range boxer. Deploy in groups against light infantry." The cost is never
    /// looked up here; callers must pass it in.
    /// </summary>
    public static string Describe(UmaRoster.Entry e,uint cost,bool chinese)
    {
        // A null entry or an Id missing from Data yields an empty string rather than an exception,
        // so callers can test for "" to mean no guide.
        Guide g; if(e==null || !Data.TryGetValue(e.Id,out g)) return "";
        return chinese ? g.ChineseName+" / "+e.Name+"\n对应："+e.BaseName+"   费用："+cost+"\n"+g.ChineseText
            : e.Name+"\nNative unit: "+e.BaseName+"   Cost: "+cost+"\n"+g.EnglishText;
    }
}
