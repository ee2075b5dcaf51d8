/*
 * Entity Framework context for the application's database: it opens a JetConnection built from the
 * connection string for the current provider, exposes one DbSet per entity, and configures the
 * relationships the attributes alone don't. Each one-to-many relationship set up in
 * OnModelCreating is required on the child side and has cascade delete turned off, while the two
 * many-to-many links from Language to Study and to StudyTemplate go through their own join tables.
 */
using Welronia.Fpsico.Helpers;
using JetEntityFrameworkProvider;
using System.Data.Entity;

namespace Welronia.Fpsico.Data
{
    public class FpsicoModel : DbContext
    {
        #region Constructors
        /// <summary>
        /// Passing true as the second argument lets the context own the connection, so disposing
        /// the context also disposes the JetConnection; the string comes from
        /// Constants.GetConnectionstring with the current provider and the name "FPSICO".
        /// </summary>
        public FpsicoModel() : base(new JetConnection(Constants.GetConnectionstring(App.Current.CurrentProvider, "FPSICO")), true) { }
        #endregion

        #region Properties
        public virtual DbSet<Answer> Answers { get; set; }
        public virtual DbSet<AnswerTemplate> AnswerTemplates { get; set; }
        public virtual DbSet<Factor> Factors { get; set; }
        public virtual DbSet<FactorZone> FactorZones { get; set; }

        public virtual DbSet<Language> Languages { get; set; }
        public virtual DbSet<Literal> Literals { get; set; }

        public virtual DbSet<Question> Questions { get; set; }
        public virtual DbSet<QuestionTemplate> QuestionTemplates { get; set; }

        public virtual DbSet<Study> Studies { get; set; }
        public virtual DbSet<StudyTemplate> StudyTemplates { get; set; }
        public virtual DbSet<Survey> Surveys { get; set; }
        public virtual DbSet<SurveyAnswer> SurveyAnswers { get; set; }

        public virtual DbSet<TemplateType> TemplateTypes { get; set; }

        public virtual DbSet<Zone> Zones { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Skips all configuration when modelBuilder is null; otherwise every relationship below is
        /// applied to the model before it is first used.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            if (modelBuilder != null)
            {
                // WithRequired makes Answer a non-null foreign key on SurveyAnswer, and
                // WillCascadeOnDelete(false) means deleting an Answer does not delete its
                // SurveyAnswer rows, so those must be removed first or the foreign key refuses the
                // delete; the other one-to-many blocks follow the same rule.
                modelBuilder.Entity<Answer>()
                    .HasMany(e => e.SurveyAnswers)
                    .WithRequired(e => e.Answer)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Factor>()
                    .HasMany(e => e.FactorZones)
                    .WithRequired(e => e.Factor)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Language>()
                    .HasMany(e => e.Literals)
                    .WithRequired(e => e.Language)
                    .WillCascadeOnDelete(false);

                // Builds the StudyLanguage join table with LanguageId as the left key and StudyId
                // as the right, so adding a Language to Study.Languages writes a row there.
                modelBuilder.Entity<Language>()
                    .HasMany(e => e.Studies)
                    .WithMany(e => e.Languages)
                    .Map(m => m.ToTable("StudyLanguage").MapLeftKey("LanguageId").MapRightKey("StudyId"));

                modelBuilder.Entity<Language>()
                    .HasMany(e => e.StudyTemplates)
                    .WithMany(e => e.Languages)
                    .Map(m => m.ToTable("StudyTemplateLanguage").MapLeftKey("LanguageId").MapRightKey("StudyTemplateId"));

                modelBuilder.Entity<Question>()
                    .HasMany(e => e.Answers)
                    .WithRequired(e => e.Question)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Question>()
                    .HasMany(e => e.SurveyAnswers)
                    .WithRequired(e => e.Question)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<QuestionTemplate>()
                    .HasMany(e => e.AnswerTemplates)
                    .WithRequired(e => e.QuestionTemplate)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Study>()
                    .HasMany(e => e.Questions)
                    .WithRequired(e => e.Study)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Study>()
                    .HasMany(e => e.Surveys)
                    .WithRequired(e => e.Study)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<StudyTemplate>()
                    .HasMany(e => e.Factors)
                    .WithRequired(e => e.StudyTemplate)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<StudyTemplate>()
                    .HasMany(e => e.Zones)
                    .WithRequired(e => e.StudyTemplate)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Survey>()
                    .HasMany(e => e.SurveyAnswers)
                    .WithRequired(e => e.Survey)
                    .WillCascadeOnDelete(false);

                modelBuilder.Entity<Zone>()
                    .HasMany(e => e.FactorZones)
                    .WithRequired(e => e.Zone)
                    .WillCascadeOnDelete(false);
            }
        }
        #endregion
    }
}
