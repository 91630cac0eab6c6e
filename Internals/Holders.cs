/*
 * Declares many sealed classes that each expose one or two static readonly objects of their own
 * type, plus three holder classes whose mutable static fields share a SettingsForm2, a
 * FeatureTracker and a Mutex across the assembly. None of these types has instance fields or
 * methods, so their objects carry no state and differ only in identity, field name and declared
 * access. Each readonly object is built by its class's static field initializer, which the runtime
 * runs once per type before any of that type's static fields is first read. The holder fields
 * start out null and are neither created nor released here, so other code must assign them before
 * they are read.
 */
using System.Media;
using System.Threading;
using System.Windows.Forms;
using CameraMouse.UserInterface;
using System.Drawing.Drawing2D;

namespace CameraMouse.Internals
{
    /// <summary>
    /// No constructor is declared, so the compiler-supplied parameterless constructor can be called
    /// anywhere in the assembly. Instance is the shared object only by convention, and new
    /// Singleton001() gives a different object that is not reference-equal to it.
    /// </summary>
    internal sealed class Singleton001
    {
        /// <summary>
        /// Because the field is readonly, the reference cannot change once type initialization has
        /// finished. The class has no static constructor, so the runtime may run this initializer
        /// at any point before the first read of Instance, not necessarily at that read.
        /// </summary>
        internal static readonly Singleton001 Instance = new Singleton001();
    }
    internal sealed class Singleton002
    {
        /// <summary>
        /// On a member of a sealed class, protected internal grants nothing beyond internal,
        /// because no class can derive from Singleton002. Any code in the assembly can read the
        /// field, just as with Singleton001.
        /// </summary>
        protected internal static readonly Singleton002 Instance = new Singleton002();
    }
    internal sealed class Singleton003
    {
        protected internal static readonly Singleton003 Instance = new Singleton003();
    }
    internal sealed class Singleton004
    {
        /// <summary>
        /// Reading Singleton004.Instance initializes only Singleton004. Each class here has its own
        /// type initializer, so reading one field never forces the creation of objects in
        /// neighbouring classes.
        /// </summary>
        internal static readonly Singleton004 Instance = new Singleton004();
    }
    internal sealed class Singleton005
    {
        protected internal static readonly Singleton005 Instance = new Singleton005();
    }
    internal sealed class Singleton006
    {
        internal static readonly Singleton006 Instance = new Singleton006();
    }
    internal sealed class Singleton007
    {
        protected internal static readonly Singleton007 Instance = new Singleton007();
    }
    internal sealed class Singleton008
    {
        /// <summary>
        /// A static field roots its object, so the object lives as long as the application domain
        /// that loaded the assembly and is never garbage-collected.
        /// </summary>
        internal static readonly Singleton008 Instance = new Singleton008();
    }
    internal sealed class Singleton009
    {
        protected internal static readonly Singleton009 Instance = new Singleton009();
    }
    internal sealed class Singleton010
    {
        internal static readonly Singleton010 Instance = new Singleton010();
    }
    internal sealed class Singleton011
    {
        protected internal static readonly Singleton011 Instance = new Singleton011();
    }
    internal sealed class Singleton012
    {
        /// <summary>
        /// Instance and SecondInstance are two separate objects. The initializers run in
        /// declaration order, so Instance is created first, and Singleton012.Instance ==
        /// Singleton012.SecondInstance is false.
        /// </summary>
        internal static readonly Singleton012 Instance = new Singleton012();
        /// <summary>
        /// The modifier differs from Instance, but the effective access is the same because the
        /// class is sealed. The Equals inherited from object compares references, so checking a
        /// value against the wrong one of the pair fails.
        /// </summary>
        protected internal static readonly Singleton012 SecondInstance = new Singleton012();
    }
    internal sealed class Singleton013
    {
        internal static readonly Singleton013 Instance = new Singleton013();
        /// <summary>
        /// Reading SecondInstance first still creates Instance too. The type initializer runs every
        /// static field initializer of Singleton013 together, in textual order.
        /// </summary>
        protected internal static readonly Singleton013 SecondInstance = new Singleton013();
    }
    internal sealed class Singleton014
    {
        /// <summary>
        /// Here the protected internal field is declared first, so it is the one created first. The
        /// constructor does nothing, so swapping the two declarations would change creation order
        /// and nothing else that can be observed.
        /// </summary>
        protected internal static readonly Singleton014 Instance = new Singleton014();
        internal static readonly Singleton014 SecondInstance = new Singleton014();
    }
    internal sealed class Singleton015
    {
        protected internal static readonly Singleton015 Instance = new Singleton015();
        internal static readonly Singleton015 SecondInstance = new Singleton015();
    }
    internal sealed class Singleton016
    {
        /// <summary>
        /// Inherits object's ToString, Equals and GetHashCode unchanged. The object therefore
        /// prints as its full type name, CameraMouse.Internals.Singleton016, compares only by
        /// reference, and keeps the same hash code for its whole lifetime.
        /// </summary>
        internal static readonly Singleton016 Instance = new Singleton016();
    }
    internal sealed class Singleton017
    {
        internal static readonly Singleton017 Instance = new Singleton017();
    }
    internal sealed class Singleton018
    {
        /// <summary>
        /// The class is sealed and declares no fields, so neither object of the pair can ever hold
        /// state. The two behave the same in every way except identity.
        /// </summary>
        internal static readonly Singleton018 Instance = new Singleton018();
        protected internal static readonly Singleton018 SecondInstance = new Singleton018();
    }
    internal sealed class Singleton019
    {
        protected internal static readonly Singleton019 Instance = new Singleton019();
    }
    internal sealed class Singleton020
    {
        internal static readonly Singleton020 Instance = new Singleton020();
    }
    internal sealed class Singleton021
    {
        internal static readonly Singleton021 Instance = new Singleton021();
        protected internal static readonly Singleton021 SecondInstance = new Singleton021();
    }
    internal sealed class Singleton022
    {
        internal static readonly Singleton022 Instance = new Singleton022();
    }
    internal sealed class Singleton023
    {
        internal static readonly Singleton023 Instance = new Singleton023();
    }
    internal sealed class Singleton024
    {
        internal static readonly Singleton024 Instance = new Singleton024();
    }
    internal sealed class Singleton025
    {
        /// <summary>
        /// The field can also be read by code in the assembly that lives outside
        /// CameraMouse.Internals. Neither access modifier limits access to a namespace, which only
        /// scopes names.
        /// </summary>
        protected internal static readonly Singleton025 Instance = new Singleton025();
    }
    internal sealed class Singleton026
    {
        protected internal static readonly Singleton026 Instance = new Singleton026();
    }
    internal sealed class Singleton027
    {
        protected internal static readonly Singleton027 Instance = new Singleton027();
    }
    internal sealed class Singleton028
    {
        protected internal static readonly Singleton028 Instance = new Singleton028();
    }
    internal sealed class Singleton029
    {
        internal static readonly Singleton029 Instance = new Singleton029();
    }
    internal sealed class Singleton030
    {
        protected internal static readonly Singleton030 Instance = new Singleton030();
    }
    internal sealed class Singleton031
    {
        protected internal static readonly Singleton031 Instance = new Singleton031();
    }
    internal sealed class Singleton032
    {
        protected internal static readonly Singleton032 Instance = new Singleton032();
    }
    internal sealed class Singleton033
    {
        protected internal static readonly Singleton033 Instance = new Singleton033();
    }
    internal sealed class Singleton034
    {
        internal static readonly Singleton034 Instance = new Singleton034();
    }
    internal sealed class Singleton035
    {
        internal static readonly Singleton035 Instance = new Singleton035();
    }
    internal sealed class Singleton036
    {
        /// <summary>
        /// With two objects per class, an identity check against one of them is false for the
        /// other. Code that stores one of the Singleton036 objects and compares against it later
        /// must use the same field both times.
        /// </summary>
        internal static readonly Singleton036 Instance = new Singleton036();
        protected internal static readonly Singleton036 SecondInstance = new Singleton036();
    }
    internal sealed class Singleton037
    {
        internal static readonly Singleton037 Instance = new Singleton037();
    }
    internal sealed class Singleton038
    {
        protected internal static readonly Singleton038 Instance = new Singleton038();
    }
    internal sealed class Singleton039
    {
        protected internal static readonly Singleton039 Instance = new Singleton039();
    }
    /// <summary>
    /// Unlike the classes around it, this one never creates an object of its own type. It only
    /// parks one shared reference in a static field.
    /// </summary>
    internal sealed class SettingsFormHolder
    {
        /// <summary>
        /// Not readonly, so any code in the assembly can replace or clear this reference at any
        /// time. It stays null until something assigns it. This class neither creates nor disposes
        /// the form, so a disposed form stays referenced until the field is overwritten.
        /// </summary>
        internal static SettingsForm2 Form;
    }
    internal sealed class Singleton040
    {
        /// <summary>
        /// A readonly static field can be assigned only by an initializer or by a static
        /// constructor of the same class. Singleton040 declares no static constructor, so both
        /// references are fixed for the life of the process.
        /// </summary>
        internal static readonly Singleton040 Instance = new Singleton040();
        protected internal static readonly Singleton040 SecondInstance = new Singleton040();
    }
    internal sealed class Singleton041
    {
        internal static readonly Singleton041 Instance = new Singleton041();
        protected internal static readonly Singleton041 SecondInstance = new Singleton041();
    }
    internal sealed class Singleton042
    {
        protected internal static readonly Singleton042 Instance = new Singleton042();
        internal static readonly Singleton042 SecondInstance = new Singleton042();
    }
    internal sealed class Singleton043
    {
        protected internal static readonly Singleton043 Instance = new Singleton043();
        internal static readonly Singleton043 SecondInstance = new Singleton043();
    }
    internal sealed class Singleton044
    {
        internal static readonly Singleton044 Instance = new Singleton044();
    }
    internal sealed class Singleton045
    {
        internal static readonly Singleton045 Instance = new Singleton045();
    }
    internal sealed class Singleton046
    {
        /// <summary>
        /// Whatever consumer code picks up Singleton046.Instance gets the very same object on every
        /// read; repeated reads never allocate.
        /// </summary>
        internal static readonly Singleton046 Instance = new Singleton046();
    }
    internal sealed class Singleton047
    {
        internal static readonly Singleton047 Instance = new Singleton047();
    }
    internal sealed class Singleton048
    {
        protected internal static readonly Singleton048 Instance = new Singleton048();
    }
    internal sealed class Singleton049
    {
        protected internal static readonly Singleton049 Instance = new Singleton049();
    }
    internal sealed class Singleton050
    {
        internal static readonly Singleton050 Instance = new Singleton050();
    }
    internal sealed class Singleton051
    {
        /// <summary>
        /// The class has no instance members besides those inherited from object. Holding
        /// Singleton051.Instance therefore offers nothing to call beyond Equals, GetHashCode,
        /// ToString and GetType.
        /// </summary>
        protected internal static readonly Singleton051 Instance = new Singleton051();
    }
    internal sealed class Singleton052
    {
        protected internal static readonly Singleton052 Instance = new Singleton052();
    }
    internal sealed class Singleton053
    {
        internal static readonly Singleton053 Instance = new Singleton053();
    }
    internal sealed class Singleton054
    {
        protected internal static readonly Singleton054 Instance = new Singleton054();
    }
    internal sealed class Singleton055
    {
        internal static readonly Singleton055 Instance = new Singleton055();
    }
    internal sealed class Singleton056
    {
        protected internal static readonly Singleton056 Instance = new Singleton056();
    }
    internal sealed class Singleton057
    {
        internal static readonly Singleton057 Instance = new Singleton057();
    }
    internal sealed class Singleton058
    {
        protected internal static readonly Singleton058 Instance = new Singleton058();
    }
    internal sealed class Singleton059
    {
        protected internal static readonly Singleton059 Instance = new Singleton059();
    }
    internal sealed class Singleton060
    {
        protected internal static readonly Singleton060 Instance = new Singleton060();
    }
    internal sealed class Singleton061
    {
        protected internal static readonly Singleton061 Instance = new Singleton061();
    }
    internal sealed class Singleton062
    {
        internal static readonly Singleton062 Instance = new Singleton062();
    }
    internal sealed class Singleton063
    {
        internal static readonly Singleton063 Instance = new Singleton063();
    }
    internal sealed class Singleton064
    {
        internal static readonly Singleton064 Instance = new Singleton064();
        protected internal static readonly Singleton064 SecondInstance = new Singleton064();
    }
    internal sealed class Singleton065
    {
        protected internal static readonly Singleton065 Instance = new Singleton065();
    }
    internal sealed class Singleton066
    {
        internal static readonly Singleton066 Instance = new Singleton066();
        protected internal static readonly Singleton066 SecondInstance = new Singleton066();
    }
    internal sealed class Singleton067
    {
        protected internal static readonly Singleton067 Instance = new Singleton067();
    }
    /// <summary>
    /// Like SettingsFormHolder, this is a holder rather than a self-instancing class, and the whole
    /// program shares one slot.
    /// </summary>
    internal sealed class FeatureTrackerHolder
    {
        /// <summary>
        /// Starts null and is writable from anywhere in the assembly. Reads and writes of a
        /// reference are atomic in .NET, but there is no lock or volatile access here, so threads
        /// that assign and read the field must arrange their own ordering.
        /// </summary>
        internal static FeatureTracker Tracker;
    }
    internal sealed class Singleton068
    {
        /// <summary>
        /// The runtime runs a type initializer only once, even when several threads read these
        /// fields at the same moment. A thread that arrives while initialization is in progress
        /// waits until both objects exist.
        /// </summary>
        internal static readonly Singleton068 Instance = new Singleton068();
        protected internal static readonly Singleton068 SecondInstance = new Singleton068();
    }
    internal sealed class Singleton069
    {
        internal static readonly Singleton069 Instance = new Singleton069();
        protected internal static readonly Singleton069 SecondInstance = new Singleton069();
    }
    internal sealed class Singleton070
    {
        protected internal static readonly Singleton070 Instance = new Singleton070();
        internal static readonly Singleton070 SecondInstance = new Singleton070();
    }
    internal sealed class Singleton071
    {
        internal static readonly Singleton071 Instance = new Singleton071();
    }
    internal sealed class Singleton072
    {
        internal static readonly Singleton072 Instance = new Singleton072();
        protected internal static readonly Singleton072 SecondInstance = new Singleton072();
    }
    internal sealed class Singleton073
    {
        internal static readonly Singleton073 Instance = new Singleton073();
    }
    internal sealed class Singleton074
    {
        protected internal static readonly Singleton074 Instance = new Singleton074();
        internal static readonly Singleton074 SecondInstance = new Singleton074();
    }
    internal sealed class Singleton075
    {
        internal static readonly Singleton075 Instance = new Singleton075();
    }
    internal sealed class Singleton076
    {
        protected internal static readonly Singleton076 Instance = new Singleton076();
    }
    internal sealed class Singleton077
    {
        protected internal static readonly Singleton077 Instance = new Singleton077();
    }
    internal sealed class Singleton078
    {
        /// <summary>
        /// Static members cannot be reached through an object reference in C#, so callers must
        /// write Singleton078.Instance. Nothing in this file reads any of these fields.
        /// </summary>
        internal static readonly Singleton078 Instance = new Singleton078();
    }
    internal sealed class Singleton079
    {
        protected internal static readonly Singleton079 Instance = new Singleton079();
        internal static readonly Singleton079 SecondInstance = new Singleton079();
    }
    internal sealed class Singleton080
    {
        protected internal static readonly Singleton080 Instance = new Singleton080();
    }
    internal sealed class Singleton081
    {
        internal static readonly Singleton081 Instance = new Singleton081();
    }
    internal sealed class Singleton082
    {
        protected internal static readonly Singleton082 Instance = new Singleton082();
    }
    internal sealed class Singleton083
    {
        protected internal static readonly Singleton083 Instance = new Singleton083();
    }
    internal sealed class Singleton084
    {
        protected internal static readonly Singleton084 Instance = new Singleton084();
    }
    internal sealed class Singleton085
    {
        protected internal static readonly Singleton085 Instance = new Singleton085();
    }
    internal sealed class Singleton086
    {
        protected internal static readonly Singleton086 Instance = new Singleton086();
    }
    internal sealed class Singleton087
    {
        protected internal static readonly Singleton087 Instance = new Singleton087();
    }
    internal sealed class Singleton088
    {
        protected internal static readonly Singleton088 Instance = new Singleton088();
    }
    internal sealed class Singleton089
    {
        protected internal static readonly Singleton089 Instance = new Singleton089();
    }
    internal sealed class Singleton090
    {
        internal static readonly Singleton090 Instance = new Singleton090();
    }
    internal sealed class Singleton091
    {
        protected internal static readonly Singleton091 Instance = new Singleton091();
    }
    internal sealed class Singleton092
    {
        internal static readonly Singleton092 Instance = new Singleton092();
    }
    internal sealed class Singleton093
    {
        internal static readonly Singleton093 Instance = new Singleton093();
    }
    internal sealed class Singleton094
    {
        protected internal static readonly Singleton094 Instance = new Singleton094();
    }
    internal sealed class Singleton095
    {
        protected internal static readonly Singleton095 Instance = new Singleton095();
    }
    internal sealed class Singleton096
    {
        /// <summary>
        /// Instance comes before SecondInstance here, as in Singleton012, so Instance is always the
        /// first of the pair to exist.
        /// </summary>
        internal static readonly Singleton096 Instance = new Singleton096();
        protected internal static readonly Singleton096 SecondInstance = new Singleton096();
    }
    internal sealed class Singleton097
    {
        internal static readonly Singleton097 Instance = new Singleton097();
        protected internal static readonly Singleton097 SecondInstance = new Singleton097();
    }
    internal sealed class Singleton098
    {
        protected internal static readonly Singleton098 Instance = new Singleton098();
        internal static readonly Singleton098 SecondInstance = new Singleton098();
    }
    internal sealed class Singleton099
    {
        internal static readonly Singleton099 Instance = new Singleton099();
    }
    internal sealed class Singleton100
    {
        protected internal static readonly Singleton100 Instance = new Singleton100();
    }
    internal sealed class Singleton101
    {
        internal static readonly Singleton101 Instance = new Singleton101();
    }
    internal sealed class Singleton102
    {
        internal static readonly Singleton102 Instance = new Singleton102();
    }
    internal sealed class Singleton103
    {
        internal static readonly Singleton103 Instance = new Singleton103();
    }
    internal sealed class Singleton104
    {
        protected internal static readonly Singleton104 Instance = new Singleton104();
    }
    internal sealed class Singleton105
    {
        internal static readonly Singleton105 Instance = new Singleton105();
    }
    internal sealed class Singleton106
    {
        protected internal static readonly Singleton106 Instance = new Singleton106();
    }
    internal sealed class Singleton107
    {
        protected internal static readonly Singleton107 Instance = new Singleton107();
    }
    internal sealed class Singleton108
    {
        internal static readonly Singleton108 Instance = new Singleton108();
    }
    internal sealed class Singleton109
    {
        /// <summary>
        /// Singleton109.Instance and Singleton110.Instance are distinct objects of unrelated types,
        /// so object.ReferenceEquals between them is always false.
        /// </summary>
        internal static readonly Singleton109 Instance = new Singleton109();
        protected internal static readonly Singleton109 SecondInstance = new Singleton109();
    }
    internal sealed class Singleton110
    {
        internal static readonly Singleton110 Instance = new Singleton110();
    }
    internal sealed class Singleton111
    {
        protected internal static readonly Singleton111 Instance = new Singleton111();
    }
    internal sealed class Singleton112
    {
        protected internal static readonly Singleton112 Instance = new Singleton112();
    }
    internal sealed class Singleton113
    {
        protected internal static readonly Singleton113 Instance = new Singleton113();
    }
    internal sealed class Singleton114
    {
        protected internal static readonly Singleton114 Instance = new Singleton114();
    }
    internal sealed class Singleton115
    {
        protected internal static readonly Singleton115 Instance = new Singleton115();
    }
    internal sealed class Singleton116
    {
        protected internal static readonly Singleton116 Instance = new Singleton116();
    }
    internal sealed class Singleton117
    {
        protected internal static readonly Singleton117 Instance = new Singleton117();
    }
    internal sealed class Singleton118
    {
        protected internal static readonly Singleton118 Instance = new Singleton118();
    }
    internal sealed class Singleton119
    {
        protected internal static readonly Singleton119 Instance = new Singleton119();
    }
    internal sealed class Singleton120
    {
        internal static readonly Singleton120 Instance = new Singleton120();
    }
    internal sealed class Singleton121
    {
        protected internal static readonly Singleton121 Instance = new Singleton121();
    }
    internal sealed class Singleton122
    {
        internal static readonly Singleton122 Instance = new Singleton122();
    }
    internal sealed class Singleton123
    {
        protected internal static readonly Singleton123 Instance = new Singleton123();
    }
    internal sealed class MutexHolder
    {
        /// <summary>
        /// Holds a System.Threading.Mutex reference that is null until assigned. Nothing here
        /// opens, waits on, releases or disposes it, so whoever stores the mutex owns those steps.
        /// A Mutex must also be released on the same thread that acquired it.
        /// </summary>
        internal static Mutex Mutex;
    }
    internal sealed class Singleton124
    {
        /// <summary>
        /// Reading either field of Singleton124 creates both objects together. Neither field is
        /// ever null after that, because readonly keeps them from being cleared later.
        /// </summary>
        internal static readonly Singleton124 Instance = new Singleton124();
        protected internal static readonly Singleton124 SecondInstance = new Singleton124();
    }
    internal sealed class Singleton125
    {
        internal static readonly Singleton125 Instance = new Singleton125();
        protected internal static readonly Singleton125 SecondInstance = new Singleton125();
    }
    internal sealed class Singleton126
    {
        protected internal static readonly Singleton126 Instance = new Singleton126();
        internal static readonly Singleton126 SecondInstance = new Singleton126();
    }
    internal sealed class Singleton127
    {
        internal static readonly Singleton127 Instance = new Singleton127();
    }
    internal sealed class Singleton128
    {
        protected internal static readonly Singleton128 Instance = new Singleton128();
    }
    internal sealed class Singleton129
    {
        internal static readonly Singleton129 Instance = new Singleton129();
    }
    internal sealed class Singleton130
    {
        protected internal static readonly Singleton130 Instance = new Singleton130();
        internal static readonly Singleton130 SecondInstance = new Singleton130();
    }
    internal sealed class Singleton131
    {
        protected internal static readonly Singleton131 Instance = new Singleton131();
    }
    internal sealed class Singleton132
    {
        protected internal static readonly Singleton132 Instance = new Singleton132();
    }
    internal sealed class Singleton133
    {
        protected internal static readonly Singleton133 Instance = new Singleton133();
    }
    internal sealed class Singleton134
    {
        internal static readonly Singleton134 Instance = new Singleton134();
    }
    internal sealed class Singleton135
    {
        protected internal static readonly Singleton135 Instance = new Singleton135();
    }
    internal sealed class Singleton136
    {
        protected internal static readonly Singleton136 Instance = new Singleton136();
    }
    internal sealed class Singleton137
    {
        /// <summary>
        /// Once initialization has finished, Instance never reads as null. The initializer assigns
        /// a newly constructed object, and readonly rules out clearing it afterwards. This differs
        /// from the three holder fields, which begin null.
        /// </summary>
        internal static readonly Singleton137 Instance = new Singleton137();
    }
    internal sealed class Singleton138
    {
        protected internal static readonly Singleton138 Instance = new Singleton138();
    }
    internal sealed class Singleton139
    {
        internal static readonly Singleton139 Instance = new Singleton139();
    }
    internal sealed class Singleton140
    {
        protected internal static readonly Singleton140 Instance = new Singleton140();
    }
    internal sealed class Singleton141
    {
        protected internal static readonly Singleton141 Instance = new Singleton141();
    }
    internal sealed class Singleton142
    {
        protected internal static readonly Singleton142 Instance = new Singleton142();
    }
    internal sealed class Singleton143
    {
        /// <summary>
        /// Like every other one-field class in this file, this one shares a single object through
        /// Instance. Because the class declares no constructor, new Singleton143() inside the
        /// assembly still yields further, separate objects.
        /// </summary>
        protected internal static readonly Singleton143 Instance = new Singleton143();
    }
}
